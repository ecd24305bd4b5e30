/*
 * Computes the difference, union or intersection of two solids, each given as a list of planar
 * Ge3dPolyline faces. calcSolid first cuts every face of each solid against the other solid's
 * faces with divideSolid, which works in each face's own plane frame and records the pieces as
 * PolylineTransform entries with Order 0. selectDividePoly then tags each piece with a flag bit
 * from a point-in-solid test. judgeSolidPosition ORs those bits into a relation code.
 * selectJudgementPosition turns the code and the operation into an outcome: nothing, clones of A,
 * of B or of both, or the pieces kept by refineSolidData, joined by GeFunction.Modify3DPolyhedron.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dramelia
{
    public class Ge3dSetOperation
    {
        private Ge3dSetOperation()
        {
        }

        /// <summary>
        /// result receives the relation code that calcSolid settles on, or 0 when calcSolid returns
        /// before classifying.
        /// </summary>
        public static List<Ge3dCurve> Diff(List<Ge3dCurve> polyA, List<Ge3dCurve> polyB, ref int result)
        {
            return calcSolid(polyA, polyB, 0, out result);
        }
        public static List<Ge3dCurve> Union(List<Ge3dCurve> polyA, List<Ge3dCurve> polyB, ref int result)
        {
            return calcSolid(polyA, polyB, 1, out result);
        }
        public static List<Ge3dCurve> Inter(List<Ge3dCurve> polyA, List<Ge3dCurve> polyB, ref int result)
        {
            return calcSolid(polyA, polyB, 2, out result);
        }

        /// <summary>
        /// op is 0 for difference, 1 for union and 2 for intersection. Returns null when either
        /// solid is empty, when an intersection has disjoint boxes, when a side has no face with a
        /// local frame, or when the outcome is empty.
        /// </summary>
        private static List<Ge3dCurve> calcSolid(List<Ge3dCurve> polyA, List<Ge3dCurve> polyB, int op, out int result)
        {
            result = 0;
            if (polyA.Count < 1 || polyB.Count < 1)
            {
                return null;
            }

            // Every curve of both solids is cast to Ge3dPolyline, so any other curve type throws
            // here. Each box grows to cover all faces of its solid.
            var boxA = new Ge3dBox();
            foreach (var cur in polyA)
            {
                ((Ge3dPolyline)cur).boundingBox(boxA, null);
            }

            var boxB = new Ge3dBox();
            foreach (var cur in polyB)
            {
                ((Ge3dPolyline)cur).boundingBox(boxB, null);
            }
            if (op == 2 && boxA.intersectsOrTouches(boxB) == false)
            {
                return null;
            }

            var listBInfoA = new List<PolylineTransform>(polyA.Count);
            var listBInfoB = new List<PolylineTransform>(polyB.Count);

            List<Ge3dPolyline> polyA2 = null, polyB2 = null;

            // When t_operation is true, a solid's faces go through the union filter; when false,
            // through the general filter. A uses the union filter for difference and union, B only
            // for union.
            switch (op)
            {
                case 0:
                    polyA2 = divideSolid(polyA, polyB, listBInfoA, true);
                    polyB2 = divideSolid(polyB, polyA, listBInfoB, false);
                    break;
                case 1:
                    polyA2 = divideSolid(polyA, polyB, listBInfoA, true);
                    polyB2 = divideSolid(polyB, polyA, listBInfoB, true);
                    break;
                case 2:
                    polyA2 = divideSolid(polyA, polyB, listBInfoA, false);
                    polyB2 = divideSolid(polyB, polyA, listBInfoB, false);
                    break;
            }

            // A null here means one solid had no face with a local frame, or the intersecting
            // faces left nothing usable.
            if (polyA2 == null || polyB2 == null)
            {
                return null;
            }

            // A's pieces are tagged with flag 0 against B and B's box, and B's pieces with flag 1
            // against A and A's box, so A and B use different bits (4 vs 16, 2 vs 8).
            selectDividePoly(listBInfoA, polyA, polyB, boxB, 0);
            selectDividePoly(listBInfoB, polyB, polyA, boxA, 1);

            int b_conf = 0;
            b_conf = judgeSolidPosition(listBInfoA, listBInfoB);
            result = b_conf;
            // A code of 0 is raised to 1 for a difference so that it takes the piece-filtering
            // path in selectJudgementPosition. For example, if all A pieces are 4 and all B pieces
            // are 16, they OR to 20, which judgeSolidPosition maps to 0. The difference then keeps
            // A's pieces, the union clones both solids, and the intersection returns null.
            if (b_conf == 0)
            {
                result = (op != 0) ? b_conf : 1;
            }
            var listD = new List<Ge3dCurve>();

            // 入体判定でやることを変更
            var pos_judge = selectJudgementPosition(listBInfoA, listBInfoB, op, result);
            // 0 gives null, 1 clones A, 2 clones B, 3 clones both, and 4 gathers the pieces left
            // by refineSolidData.
            switch (pos_judge)
            {
                case 0:
                    listD = null;
                    break;
                case 1:
                    {
                        listD.Capacity = polyA.Count;
                        foreach (var ci in polyA)
                        {
                            var cur = (Ge3dCurve)ci.Clone();
                            listD.Add(cur);
                        }
                        break;
                    }
                case 2:
                    {
                        foreach (var ci in polyB)
                        {
                            var cur = (Ge3dCurve)ci.Clone();
                            listD.Add(cur);
                        }
                        break;
                    }
                case 3:
                    {
                        foreach (var ci in polyA)
                        {
                            var cur = (Ge3dCurve)ci.Clone();
                            listD.Add(cur);
                        }

                        foreach (var ci in polyB)
                        {
                            var cur = (Ge3dCurve)ci.Clone();
                            listD.Add(cur);
                        }
                        break;
                    }
                default:
                    {
                        foreach (var vi in listBInfoA)
                        {
                            listD.Add(vi.Polyline);
                        }
                        foreach (var vi in listBInfoB)
                        {
                            listD.Add(vi.Polyline);
                        }

                        // The A and B pieces that survived refineSolidData are passed together to
                        // Modify3DPolyhedron, and its result is returned.
                        listD = GeFunction.Modify3DPolyhedron(listD);
                        break;
                    }
            }

            return listD;
        }

        /// <summary>
        /// ORs the Order flags of both lists and maps them to a code. It returns 0 or 5 when none
        /// of 2, 8 or 32 is set (5 if 64 is set). It returns 4 when 32 is set and no other bit but
        /// 1. It returns 2 when 2, 16 and 64 are all absent. Otherwise it returns 1 if any of 4, 8
        /// or 64 is set, else 3. For example, A all 2 with B all 16 gives 18, which ends in 3; A
        /// all 4 with B all 8 gives 12, which ends in 2.
        /// </summary>
        private static int judgeSolidPosition(List<PolylineTransform> listA, List<PolylineTransform> listB)
        {
            int flagAl = 0;
            for (int i = 0; i < listA.Count; i++)
            {
                flagAl |= listA[i].Order;
            }

            if (listB != null)
            {
                for (int i = 0; i < listB.Count; i++)
                {
                    flagAl |= listB[i].Order;
                }
            }

            if ((flagAl & (2 | 8 | 32)) == 0)
            {
                return (flagAl & 64) != 0 ? 5 : 0;
            }

            if ((flagAl & (2 | 4 | 8 | 16 | 64)) == 0)
            {
                return 4;
            }

            if ((flagAl & (2 | 16 | 64)) == 0)
            {
                return 2;
            }

            return (flagAl & (4 | 8 | 64)) != 0 ? 1 : 3;
        }

        /// <summary>
        /// Pieces whose box does not touch the other solid's box (boxA) take the same bit as Test
        /// result 0 (4 or 16) without being tested. Other pieces are tested at an interior point
        /// against polyB, the other solid: Ge3dInside.Test result 0 gives 4 for A (flag 0) or 16
        /// for B, and result 1 gives 2 or 8.
        /// </summary>
        private static void selectDividePoly(List<PolylineTransform> vec, List<Ge3dCurve> polyA, List<Ge3dCurve> polyB, Ge3dBox boxA, int flag)
        {
            double dtol = Tolerance2.Tol;
            var boxc = new Ge3dBox();
            for (int i = 0; i < vec.Count; ++i)
            {
                var vi = vec[i];
                boxc.initialize();
                vi.Polyline.boundingBox(boxc, null);
                if (boxc.intersectsOrTouches(boxA))
                {
                    Ge3dPoint pt = default;
                    // A piece with no interior point found gets 1, which refineSolidData drops for
                    // every operation.
                    if (getInsidePoint(vi, out pt) == false)
                    {
                        vi.Order = 1;
                        continue;
                    }

                    switch (Ge3dInside.Test(pt, polyB))
                    {
                        case 0: vi.Order = (flag == 0) ? 4 : 16; break;
                        case 1: vi.Order = (flag == 0) ? 2 : 8; break;
                        default:
                            {
                                // For boundary pieces of A, the point is moved 2×tol along the
                                // frame's w axis and tested against both solids; equal results
                                // give 32 and different results give 64. Boundary pieces of B get
                                // 1 and are dropped later.
                                if (flag == 0)
                                {
                                    var n = vi.Matrix.w;
                                    double dtol2 = dtol * 2.0;
                                    n.x = n.x * dtol2;
                                    n.y = n.y * dtol2;
                                    n.z = n.z * dtol2;
                                    pt.translateBy(ref n);
                                    if (Ge3dInside.Test(pt, polyA) == Ge3dInside.Test(pt, polyB))
                                    {
                                        vi.Order = 32;
                                    }
                                    else
                                    {
                                        vi.Order = 64;
                                    }
                                }
                                else
                                {
                                    vi.Order = 1;
                                }
                            }
                            break;
                    }
                }
                else
                {
                    vi.Order = (flag == 0) ? 4 : 16;
                }

                // The write-back matters if PolylineTransform is a struct, since vi would then be
                // a copy.
                vec[i] = vi;
            }
            return;
        }

        /// <summary>
        /// Cuts each face of polyA along the faces of polyB, returns the resulting pieces and adds
        /// one PolylineTransform per piece to listD. Faces with no localToWorldMatrix are removed
        /// from both working lists before cutting, and null is returned if either list ends up
        /// empty.
        /// </summary>
        static List<Ge3dPolyline> divideSolid(List<Ge3dCurve> polyA, List<Ge3dCurve> polyB, List<PolylineTransform> listD, bool t_operation)
        {
            int seqA_nLines = polyA.Count;
            int seqB_nLines = polyB.Count;

            Ge3dMatrix[,] mtxLocal = new Ge3dMatrix[2, Math.Max(seqA_nLines, seqB_nLines)];

            var seq1 = new List<Ge3dPolyline>(polyA.Count);
            var seq2 = new List<Ge3dPolyline>(polyB.Count);

            foreach (var ci in polyA)
            {
                seq1.Add((Ge3dPolyline)ci);
            }
            foreach (var ci in polyB)
            {
                seq2.Add((Ge3dPolyline)ci);
            }

            {
                // Removing the face and stepping li back keeps the mtxLocal indices aligned with
                // the compacted seq1 and seq2 lists.
                for (int li = 0; li < seqA_nLines; ++li)
                {
                    Ge3dMatrix mtx = null;
                    mtx = seq1[li].localToWorldMatrix();
                    if (mtx == null)
                    {
                        seq1.RemoveAt(li);
                        --seqA_nLines;
                        --li;
                        continue;
                    }
                    mtxLocal[0, li] = mtx;
                }
                if (seqA_nLines <= 0)
                {
                    // ポリラインが存在しない。
                    return null;
                }
                {
                    for (int li = 0; li < seqB_nLines; ++li)
                    {
                        Ge3dMatrix mtx = null;
                        mtx = seq2[li].localToWorldMatrix();
                        if (mtx == null)
                        {
                            seq2.RemoveAt(li);
                            --seqB_nLines;
                            --li;
                            continue;
                        }
                        mtxLocal[1, li] = mtx;
                    }
                }
            }
            if (seqB_nLines < 1)
            {
                return null;
            }

            listD.Capacity = seqA_nLines * 2;

            var oper = new List<Ge3dPolyline>(seqA_nLines);

            Ge3dBox boxA = new Ge3dBox(), boxB = new Ge3dBox();
            double dctol = Tolerance2.CTol;
            for (int i = 0; i < seqA_nLines; i++)
            {
                var tmpOprSeq2 = new List<Ge3dCurve>(seqA_nLines);
                List<Ge2dPolyline> detPlgon = null;
                boxA.initialize();
                seq1[i].boundingBox(boxA, null);
                // Only B faces whose box touches the A face's box are used as cutters.
                for (int j = 0; j < seqB_nLines; ++j)
                {
                    boxB.initialize();
                    seq2[j].boundingBox(boxB, null);
                    if (!boxA.intersectsOrTouches(boxB))
                    {
                        continue;
                    }

                    double dot = mtxLocal[0, i].w.dotProduct(ref mtxLocal[1, j].w);
                    var polB = (Ge3dPolyline)seq2[j].Clone();
                    Ge3dPlane aPlane = new Ge3dPlane(mtxLocal[0, i]);
                    double adot = Math.Abs(dot);
                    // A normal dot product near 0 means the planes are perpendicular. The B face
                    // is then projected onto A's plane along A's normal and kept as a cutter when
                    // projectionWith succeeds.
                    if (adot < dctol)
                    {
                        if (polB.projectionWith(aPlane, mtxLocal[0, i].w))
                        {
                            tmpOprSeq2.Add(polB);
                        }

                    }
                    else if (Math.Abs(adot - 1.0) > dctol)
                    {
                        // When the planes are neither perpendicular nor parallel, the B face is
                        // split by A's plane and the parts lying on the plane become line cutters
                        // via OnSurfaceLines. Near-parallel faces (|dot| ≈ 1) add no cutter.
                        var divpgon = new Ge3dPolygonDivider(polB, aPlane).doDivide1Result();
                        List<Ge3dLine> cPoly = null;
                        if (divpgon != null)
                        {
                            foreach (var div in divpgon)
                            {
                                cPoly = GeFunction.OnSurfaceLines(div, aPlane);
                                if (cPoly != null)
                                {
                                    foreach (var cpi in cPoly)
                                    {
                                        tmpOprSeq2.Add(cpi.asPolyline());
                                    }
                                }
                            }
                        }
                        else
                        {
                            cPoly = GeFunction.OnSurfaceLines(polB, aPlane);
                            if (cPoly != null)
                            {
                                foreach (var c in cPoly)
                                {
                                    tmpOprSeq2.Add(c.asPolyline());
                                }
                            }
                        }
                    }
                }

                Ge3dPolyline localTmp;
                localTmp = (Ge3dPolyline)seq1[i].Clone();
                // With no cutters, the face is kept whole and not reversed.
                if (tmpOprSeq2.Count <= 0)
                {
                    oper.Add(localTmp);
                    _tmpinfo(localTmp, mtxLocal[0, i], listD, false);
                    continue;
                }
                // The cutters and the face are moved into the face's frame with the transposed
                // matrix; the resulting 2D regions are moved back further down with the frame
                // matrix itself.
                var pinvlcl2 = mtxLocal[0, i].transposedCopy();
                tmpOprSeq2.Add(localTmp);
                foreach (var tmp in tmpOprSeq2)
                {
                    tmp.transformBy(pinvlcl2);
                }

                // A face whose lines cannot be regulated, that yields no region, or whose filter
                // leaves nothing is dropped from both the result and listD.
                var regLines = GeFunction.RegulateLines(tmpOprSeq2);
                if (regLines == null)
                {
                    continue;
                }

                detPlgon = Ge2dMakePolygon.Min(regLines);
                if (detPlgon == null)
                {
                    continue;
                }

                // The face's 2D outline lets the filters remove regions that touch its boundary.
                Ge2dPolyline a1 = new Ge2dPolyline(localTmp);
                if (t_operation == true)
                {
                    mesh_createUNIONjudge(a1, ref detPlgon);
                }
                else
                {
                    mesh_createGENERALjudge(a1, ref detPlgon);
                }

                if (detPlgon.Count < 1)
                {
                    continue;
                }

                var otmp = new List<Ge3dPolyline>(detPlgon.Count);
                foreach (var ip in detPlgon)
                {

                    localTmp = new Ge3dPolyline(ip);
                    localTmp.transformBy(mtxLocal[0, i]);
                    otmp.Add(localTmp);
                }

                // Only the first piece's frame is checked. When isParallel reports its normal
                // parallel to the face's normal, every piece of this face is reversed in _tmpinfo.
                // If the first piece has no frame, the whole face is dropped.
                var fstpl = otmp[0];
                var pp_cptr = fstpl.localToWorldMatrix();
                if (pp_cptr == null)
                {
                    continue;
                }
                bool rf = false;
                if (mtxLocal[0, i].w.isParallel(ref pp_cptr.w))
                {
                    rf = true;
                }
                foreach (var oi in otmp)
                {
                    oper.Add(oi);
                    _tmpinfo(oi, mtxLocal[0, i], listD, rf);
                }
            }
            return oper;
        }

        /// <summary>
        /// Filters both lists and returns 4 when r is 1, when r is 5 with union, or when r is 2
        /// with difference. Otherwise it maps r straight to a clone code and leaves the lists
        /// untouched. For union, 0 gives 3, 3 gives 2 and any other code gives 1. For difference, 0
        /// or 5 gives 1 and any other code gives 0. For intersection, 0 or 5 gives 0, 2 gives 2 and
        /// any other code gives 1.
        /// </summary>
        private static int selectJudgementPosition(List<PolylineTransform> listA, List<PolylineTransform> listB, int op, int r)
        {
            if (r != 1 && !(op == 1 && r == 5) && !(op == 0 && r == 2))
            {
                if (op == 1)
                {
                    if (r == 0)
                    {
                        return 3;
                    }
                    return (r == 3) ? 2 : 1;
                }

                if (op == 0)
                {
                    return (r == 0 || r == 5) ? 1 : 0;
                }

                switch (r)
                {
                    case 0:
                    case 5:
                        return 0;

                    case 2:
                        return 2;
                }
                return 1;
            }

            refineSolidData(listA, op);
            refineSolidData(listB, op);

            return 4;
        }

        /// <summary>
        /// Removes pieces whose Order is not in the operation's set: 4, 8 and 64 for difference; 4,
        /// 16 and 32 for union; 2, 8 and 32 for intersection. Pieces tagged 1 or left at 0
        /// therefore never survive. After a removal, i is not advanced, so the entry that moves
        /// into slot i is still checked.
        /// </summary>
        private static void refineSolidData(List<PolylineTransform> lis, int op)
        {
            byte ast;
            int i = 0;
            int loop = lis.Count;
            while (i < loop)
            {
                ast = (byte)lis[i].Order;
                bool keep;
                switch (op)
                {
                    case 0:
                        keep = ast == 4 || ast == 8 || ast == 64;
                        break;
                    case 1:
                        keep = ast == 4 || ast == 16 || ast == 32;
                        break;
                    default:
                        keep = ast == 2 || ast == 8 || ast == 32;
                        break;
                }
                if (keep)
                {
                    ++i;
                }
                else
                {
                    lis.RemoveAt(i);
                    --loop;
                }
            }
            return;
        }

        /// <summary>
        /// Moves the piece into its frame as a 2D polyline. It tries the midpoint of edge 0–1,
        /// after Module1.OffsetSegmentEndpoints with 2×tol, then the midpoint of edge 1–2 with
        /// -2×tol. The first midpoint for which Ge2dInside.Test returns 1 is mapped back with the
        /// frame and returned. It returns false when both fail, and it needs at least three points.
        /// </summary>
        private static bool getInsidePoint(PolylineTransform polyline, out Ge3dPoint p)
        {
            int i;
            var dtol2 = Tolerance2.Tol * 2.0;
            Ge2dPoint a0, a1;
            Ge3dMatrix pinvlcl = polyline.Matrix.transposedCopy();
            var line = (Ge3dPolyline)polyline.Polyline.Clone();
            line.transformBy(pinvlcl);
            var pol = new Ge2dPolyline(line);
            var cptr = pol.points;
            p = new Ge3dPoint();
            Ge2dPoint ptr_2 = default;

            a1 = default;
            a0 = default;
            for (i = 0; ; i++)
            {
                a1 = cptr[i];
                int next = i + 1;
                a0 = cptr[next];
                if (i == 1)
                {
                    dtol2 = -dtol2;
                }

                Module1.OffsetSegmentEndpoints(ref a1, ref a0, dtol2);
                Module1.ComputeMidpoint(ref a1, ref a0, ref ptr_2);

                if (Ge2dInside.Test(ptr_2, pol) == 1)
                {
                    break;
                }

                // After the second edge, next is 2, so at most two edges are tried.
                if (next >= 2)
                {
                    return false;
                }
            }

            p = (Ge3dPoint)ptr_2;
            p.transformBy(polyline.Matrix);
            return true;
        }

        /// <summary>
        /// Records a piece with its face's frame and Order 0; selectDividePoly assigns the real tag
        /// later. When t_f is set, reversed() is called on the piece first.
        /// </summary>
        private static void _tmpinfo(Ge3dPolyline lin, Ge3dMatrix mtx, List<PolylineTransform> listD, bool t_f)
        {
            if (t_f) { ((Ge3dCurve)lin).reversed(); }
            PolylineTransform wk = new PolylineTransform
            {
                Polyline = lin,
                Matrix = mtx,
                Order = 0
            };
            listD.Add(wk);
        }

        /// <summary>
        /// Drops regions that PolylineTouchesBoundary reports against the face outline, then
        /// normalises the rest with NormalizePolyPolygon. The replaced list reaches the caller
        /// through ref.
        /// </summary>
        private static void mesh_createUNIONjudge(Ge2dPolyline splp, ref List<Ge2dPolyline> detPlgon)
        {
            int i;
            for (i = 0; i < detPlgon.Count; ++i)
            {
                if (Module1.PolylineTouchesBoundary(splp, detPlgon[i]) == true)
                {
                    detPlgon.RemoveAt(i);
                    --i;
                }
            }

            // pn and qw count polygons plus holes before and after normalising; for example, three
            // regions with one hole among them give 4. If the counts are equal, regions for which
            // IsPolylineInside(face hole, region) holds are removed. If they differ,
            // query_polyHole merges overlapping holes instead.
            int pn = 0;
            for (i = 0; i < detPlgon.Count; i++)
            {
                var hole = detPlgon[i];
                pn += 1 + hole.holeCount;
            }
            var detPlgon2 = GeFunction.NormalizePolyPolygon(detPlgon);
            detPlgon = detPlgon2;

            int qw = 0;
            foreach (var ps in detPlgon2)
            {
                qw += 1 + ps.holeCount;
            }

            if (pn == qw)
            {
                if (splp.hasHole())
                {
                    var hole = splp.holes;
                    int hw = hole.Count;
                    for (i = 0; i < hw; ++i)
                    {
                        for (int j = 0; j < detPlgon.Count; ++j)
                        {
                            if (Module1.IsPolylineInside(hole[i], detPlgon[j]))
                            {
                                detPlgon.RemoveAt(j);
                                --j;
                            }
                        }
                    }
                }
            }
            else
            {
                query_polyHole(detPlgon);
            }
        }

        /// <summary>
        /// Drops regions that touch the face outline; only a face with holes goes on to
        /// normalisation. For each face hole, any region hole for which IsPolylineInside(face hole,
        /// region hole) holds is taken out of its region and appended to detPlgon as a region of
        /// its own.
        /// </summary>
        private static void mesh_createGENERALjudge(Ge2dPolyline splp, ref List<Ge2dPolyline> detPlgon)
        {
            int i;
            for (i = 0; i < detPlgon.Count; ++i)
            {
                if (Module1.PolylineTouchesBoundary(splp, detPlgon[i]) == true)
                {
                    detPlgon.RemoveAt(i);
                    --i;
                }
            }

            if (splp.hasHole() == false)
            {
                return;
            }

            detPlgon = GeFunction.NormalizePolyPolygon(detPlgon);
            var hole = splp.holes;
            int hw = hole.Count;
            for (i = 0; i < hw; i++)
            {
                for (int dps = 0; dps < detPlgon.Count; dps++)
                {
                    var lj = 0;
                    if (detPlgon[dps].hasHole())
                    {
                        var lrps = detPlgon[dps].holes;
                        // lj is not advanced after RemoveAt because the next hole moves into slot
                        // lj. Appended regions are also visited by the dps loop, since it reads
                        // detPlgon.Count on every pass.
                        while (lj < lrps.Count)
                        {
                            if (Module1.IsPolylineInside(hole[i], lrps[lj]) == false)
                            {
                                ++lj;
                                continue;
                            }

                            detPlgon.Add(lrps[lj]);
                            lrps.RemoveAt(lj);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges pairs of overlapping holes of each polygon when their union is one polygon
        /// without holes.
        /// </summary>
        private static void query_polyHole(List<Ge2dPolyline> detPlgon)
        {
            List<Ge2dPolyline> hlps;
            Ge2dBox baa = new Ge2dBox(), bab = new Ge2dBox();
            for (int i = detPlgon.Count, dps = 0; dps < i; dps++)
            {
                var ps = detPlgon[dps];
                if (ps.hasHole() == false)
                {
                    continue;
                }

                // The outer polygon's orientation decides how each merged hole is oriented below.
                bool o = ps.isClockwise();

                hlps = ps.holes;
                for (int j = 0; j < hlps.Count; j++)
                {
                    var itm = hlps[j];
                    baa.initialize();
                    itm.boundingBox(baa);

                    for (int jk = j + 1; jk < hlps.Count; jk++)
                    {
                        var it = hlps[jk];
                        bab.initialize();
                        it.boundingBox(bab);
                        if (baa.intersectsOrTouches(bab) == false)
                        {
                            continue;
                        }

                        int qw = 0;
                        var rlps = Ge2dSetOperation.Union(itm, it, ref qw);

                        if (rlps == null || rlps.Count != 1 || rlps[0].hasHole())
                        {
                            continue;
                        }

                        // jk is removed before j because jk > j, so index j still names itm. The
                        // merged hole is appended at the end and is compared again later. --j
                        // makes the loop resume at the hole that moved into slot j.
                        hlps.RemoveAt(jk);
                        hlps.RemoveAt(j);
                        --j;
                        --jk;
                        var clp = rlps[0];
                        hlps.Add(clp);
                        // reversed() is called when the merged hole turns the same way as its
                        // outer polygon.
                        if (o == clp.isClockwise())
                        {
                            ((Ge2dCurve)clp).reversed();
                        }
                        break; // itm is gone: go on with the next hole
                    }
                }
            }
        }
    }
}
