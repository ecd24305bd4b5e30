/*
 * Boolean operations (difference, union, intersection) on two 2D polylines, and clipping of one
 * curve against a polygon. _opr converts both shapes to basic curves, explodes them into segments,
 * cuts each set at the other's segments with _divisionCurve, and labels every piece with
 * _curvesPosition by where its midpoint lies relative to the other shape. _matchCurves ORs those
 * labels into one relation code. _curvesMatch then either picks whole inputs as the answer or
 * drops the pieces the chosen operation doesn't keep. Surviving pieces are rebuilt into closed
 * polygons or, when an open A is cut by B, chained into open polylines by _polylinesMargin.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dramelia
{
	/// <summary>
	/// 集合演算
	/// </summary>
	public class Ge2dSetOperation
	{
		/// <summary>
		/// 演算: 差.
		/// </summary>
		private const int OPR_DIFF = 0;

		/// <summary>
		/// 演算: 和.
		/// </summary>
		private const int OPR_UNION = 1;

		/// <summary>
		/// 演算: 交差.
		/// </summary>
		private const int OPR_INTER = 2;

		/// <summary>
		/// 内外判定: 外部.
		/// </summary>
		private const int TEST_OUTSIDE = 0;

		/// <summary>
		/// 内外判定: 内部.
		/// </summary>
		private const int TEST_INSIDE = 1;

		/// <summary>
		/// DifferenceCurve の結果.
		/// </summary>
		private const int RESULT_NONE = 0;
		/// <summary>
		/// Codes written to DifferenceCurve's result: PARTIAL when some piece lay inside the
		/// polygon, INSIDE when nothing was kept and some piece lay inside, ON when a piece lay on
		/// the boundary and none inside.
		/// </summary>
		private const int RESULT_PARTIAL = 1;
		private const int RESULT_INSIDE = 2;
		private const int RESULT_ON = 3;

		/// <summary>
		/// カーブの位置.
		/// </summary>
		private const byte MATCH_FREE = 0;   // 未連結
		/// <summary>
		/// FREE and LINK reuse the position lists after classification to mark which pieces are
		/// already chained; LINK has the same value 1 as MATCH_ON.
		/// </summary>
		private const byte MATCH_LINK = 1;   // 連結済
		/// <summary>
		/// ON is given only to B's on-boundary pieces; no mask in _matchCurves tests it, and
		/// _curvesMatch drops it in every mode, so shared edges come only from A's copy.
		/// </summary>
		private const byte MATCH_ON = 1;     // BのカーブがAの辺上
		/// <summary>
		/// The other labels are separate bits, so _matchCurves can OR the labels of all pieces into
		/// one mask.
		/// </summary>
		private const byte MATCH_A = 2;      // AのカーブがBの内部
		private const byte MATCH_OUT_A = 4;  // AのカーブがBの外部
		private const byte MATCH_B = 8;      // BのカーブがAの内部
		private const byte MATCH_OUT_B = 16; // BのカーブがAの外部
		private const byte MATCH_SAME = 32;    // AのカーブがBの辺上 (同じ向き)
		private const byte MATCH_REVERSE = 64; // AのカーブがBの辺上 (逆向き)

		/// <summary>
		/// 二つのポリラインの関係.
		/// </summary>
		private const int NO_MATCH = 0;
		/// <summary>
		/// Relation codes from _matchCurves, also passed back through the result argument of Diff,
		/// Union and Inter.
		/// </summary>
		private const int PARTIAL = 1;
		private const int B_INSIDE_A = 2;
		private const int A_INSIDE_B = 3;
		private const int SAME = 4;
		private const int TOUCH = 5;

		/// <summary>
		/// 出力する結果.
		/// </summary>
		private const int NOTHING = 0;
		/// <summary>
		/// Outcome of the result-level _curvesMatch: return an input unchanged, both inputs,
		/// nothing, or rebuild from the remaining pieces (MERGE).
		/// </summary>
		private const int OUT_A = 1;
		private const int OUT_B = 2;
		private const int OUT_BOTH = 3;
		private const int OUT_MERGE = 4;

		/// <summary>
		/// All members are static; the private constructor prevents instances.
		/// </summary>
		private Ge2dSetOperation()
		{
		}

		/// <summary>
		/// 差.
		/// </summary>
		public static List<Ge2dPolyline> Diff(Ge2dPolyline polyA, Ge2dPolyline polyB, ref int result)
		{
			// result receives the relation code, or 0 (NO_MATCH) when _opr leaves before
			// classifying.
			return _opr(polyA, polyB, OPR_DIFF, ref result);
		}

		/// <summary>
		/// 和.
		/// </summary>
		public static List<Ge2dPolyline> Union(Ge2dPolyline polyA, Ge2dPolyline polyB, ref int result)
		{
			return _opr(polyA, polyB, OPR_UNION, ref result);
		}

		/// <summary>
		/// 交点.
		/// </summary>
		public static List<Ge2dPolyline> Inter(Ge2dPolyline polyA, Ge2dPolyline polyB, ref int result)
		{
			return _opr(polyA, polyB, OPR_INTER, ref result);
		}

		///<summary>
		/// Diff curve 1999.6.1 .
		///</summary>
		public static List<Ge2dCurve> DifferenceCurve(Ge2dCurve curve, Ge2dPolyline poly, int mode, ref int result)
		{
			// Result stays NONE when the boxes don't meet, so a null return can mean no contact, a
			// curve fully inside, or one lying only on the boundary outside union mode.
			result = RESULT_NONE;

			Ge2dBox box0 = new Ge2dBox();
			var box1 = new Ge2dBox();
			curve.boundingBox(box0);
			poly.boundingBox(box1);
			if (!box0.intersectsOrTouches(box1))
			{
				return null;
			}

            List<Ge2dCurve> newCurves;
			newCurves = new List<Ge2dCurve>(poly.pointCount);
			// The curve is the only element at first; _divisionCurve replaces it with its first
			// piece and appends the rest.
			newCurves.Add(curve);

			List<Ge2dCurve> diffCurves;
			diffCurves = poly.explode();
			_divisionCurve(newCurves, diffCurves); // 分割

			List<Ge2dCurve> resultCurves;
			resultCurves = new List<Ge2dCurve>(newCurves.Count);
			// Example: a segment that enters a square through one side is cut into two pieces; the
			// outer one is returned and result becomes PARTIAL.
			for (int i = 0; i < newCurves.Count; i++)
			{
				var c0 = newCurves[i];
				int stat;
				// Because the curve is cut at every polygon edge, each piece is judged by its
				// midpoint alone.
				stat = Ge2dInside.Test(c0.middlePoint, poly);
				switch (stat)
				{
					case TEST_OUTSIDE:
						resultCurves.Add(c0);
						break;
					case TEST_INSIDE:
						result = RESULT_PARTIAL;
						break;
					// Neither inside nor outside means on the boundary; only union keeps the
					// piece, ON never overwrites PARTIAL, and a later inside piece turns ON into
					// PARTIAL.
					default:
						if (mode == OPR_UNION)
						{
							resultCurves.Add(c0);
						}
						if (result != RESULT_PARTIAL) result = RESULT_ON;
						break;
				}
			}
			if (resultCurves.Count == 0)
			{
				// 1999.11.15
				if (result == RESULT_PARTIAL)
				{
					// Nothing survived and some piece was inside, so the curve lies within the
					// polygon apart from any boundary pieces.
					result = RESULT_INSIDE;
				}
				return null;
			}
			return resultCurves;
		}

		///<summary>
		/// Include 1999.6.25 .
		///</summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IncludeCurve(Ge2dCurve curve, Ge2dPolyline poly)
		{
			Ge2dBox box0, box1;

			box0 = new Ge2dBox();
			box1 = new Ge2dBox();
			curve.boundingBox(box0);
			poly.boundingBox(box1);
			// Quick reject: the polygon's box must enclose the curve's box before any point test
			// runs.
			if (!box1.containsOrTouches(box0))
			{
				return false;
			}

			// Only the midpoint and both ends are tested, and a point on the boundary counts as
			// included.
			if (Ge2dInside.Test(curve.middlePoint, poly) == TEST_OUTSIDE) return false;
			if (Ge2dInside.Test(curve.startPoint, poly) == TEST_OUTSIDE) return false;
			if (Ge2dInside.Test(curve.endPoint, poly) == TEST_OUTSIDE) return false;
			return true;
		}

		/// <summary>
		/// divisionCurve.
		/// </summary>
		private static void _divisionCurve(List<Ge2dCurve> curves0, List<Ge2dCurve> curves1)
		{
			List<Ge2dCurve> divisionCurves;
			int count0 = curves0.Count;
			int count1 = curves1.Count;
            // Boxes are built once so that box overlap can skip divisionBy calls; boxes0 grows in
            // step with curves0.
            var boxes0 = new List<Ge2dBox>(count0);
			List<Ge2dBox> boxes1 = new List<Ge2dBox>(count1);

			for (int i = 0; i < count0; i++)
			{
				Ge2dBox box0 = new Ge2dBox();
				curves0[i].boundingBox(box0);
				boxes0.Add(box0);
			}
			for (int i = 0; i < count1; i++)
			{
				Ge2dBox box1 = new Ge2dBox();
				curves1[i].boundingBox(box1);
				boxes1.Add(box1);
			}
            // size grows as pieces are appended, so each new piece is also tested against every
            // curve in curves1; curves1 itself is never changed.
            for (int i = 0, j, size = count0; i < size; i++)
			{
				Ge2dCurve curve0 = curves0[i];
				Ge2dBox box0 = boxes0[i];

				for (j = 0; j < count1; j++)
				{
					if (box0.intersectsOrTouches(boxes1[j]))
					{
						// 1999.12.23
						divisionCurves = curve0.divisionBy(curves1[j], true);
						if (divisionCurves != null)
						{
							// The first piece replaces curve0 in place and its box is refitted, so
							// the remaining j iterations keep cutting that piece rather than the
							// whole original curve.
							curve0 = divisionCurves[0];
							box0.initialize();
							curve0.boundingBox(box0);
							curves0[i] = curve0; // overwrite
							for (int k = 1; k < divisionCurves.Count; k++)
							{
								Ge2dBox box2 = new Ge2dBox();
								divisionCurves[k].boundingBox(box2);
								// The other pieces go to the end of curves0 with their own boxes,
								// keeping curves0[n] and boxes0[n] aligned.
								curves0.Add(divisionCurves[k]);
								boxes0.Add(box2);
							}
							// Example: count0 = 1 and a split into three pieces make size 3, so
							// the outer loop also runs for i = 1 and 2.
							size += (divisionCurves.Count - 1);
						}
					}
				}
			}
		}

		/// <summary>
		/// Operation of two polylines.
		/// </summary>
		private static List<Ge2dPolyline> _opr(Ge2dPolyline polyA, Ge2dPolyline polyB,
			 int mode, ref int result)
		{
			List<Ge2dPolyline> resultPolys;
			resultPolys = new List<Ge2dPolyline>(2);
			result = 0;

			// Union skips the disjoint-box rejection because two separate shapes still yield both
			// as the result (OUT_BOTH).
			if (mode != OPR_UNION)
			{
				Ge2dBox box0, box1;
				box0 = new Ge2dBox();
				box1 = new Ge2dBox();
				polyA.boundingBox(box0);
				polyB.boundingBox(box1);
				if (!box0.intersectsOrTouches(box1))
				{
					return null;
				}
			}

			// B must be closed in every mode; A may be open only for a difference, where B cuts
			// the open line.
			if (!polyB.closed)
			{
				return null;
			}

			if (!polyA.closed)
			{
				if (mode != OPR_DIFF)
				{
					return null;
				}
			}

			// This tolerance is used only to convert non-basic polylines; the piece tests use
			// Tolerance2.Tol.
			double tol2 = GbSystemVariable.GetDouble(8221);
			if (!polyA.isBasicCurve())
			{
				polyA = (Ge2dPolyline)polyA.asBasicCurve(tol2);
			}
			if (!polyB.isBasicCurve())
			{
				polyB = (Ge2dPolyline)polyB.asBasicCurve(tol2);
			}

			List<Ge2dCurve> curvesA = polyA.explode();
			List<Ge2dCurve> curvesB = polyB.explode();

			List<Ge2dCurve> curvesAA = null;
			List<byte> positionsA, positionsB;
			if (polyA.closed)
			{
				// curvesA is rewritten by the next call, so the unsplit A segments are copied
				// first; B is cut by those original segments.
				curvesAA = new List<Ge2dCurve>(curvesA);
				_divisionCurve(curvesA, curvesB);
				_divisionCurve(curvesB, curvesAA);
				positionsA = new List<byte>(curvesA.Count);
				positionsB = new List<byte>(curvesB.Count);
				// mode 0 gives A's pieces the A-side labels and resolves the direction of
				// on-boundary pieces; mode 1 gives B's pieces the B-side labels.
				_curvesPosition(polyA, polyB, curvesA, positionsA, 0);
				_curvesPosition(polyB, polyA, curvesB, positionsB, 1);
			}
			else
			{
				_divisionCurve(curvesA, curvesB); // 分割
				positionsA = new List<byte>(curvesA.Count);
				_curvesPosition(polyA, polyB, curvesA, positionsA, 0);
				// With an open A there are no B labels; _matchCurves and _curvesMatch both accept
				// null here.
				positionsB = null;
			}

			// get match curves.
			int tstat;
			tstat = _matchCurves(positionsA, positionsB);
			result = tstat;

			int rst;
			rst = _curvesMatch(curvesA, positionsA, curvesB, positionsB, mode, tstat);

			switch (rst)
			{
				case NOTHING:
					break;
				case OUT_A:
					resultPolys.Add(polyA);
					break;
				case OUT_B:
					resultPolys.Add(polyB);
					break;
				case OUT_BOTH:
					resultPolys.Add(polyA);
					resultPolys.Add(polyB);
					break;
				default:
					// An open A cut by B: the kept pieces are chained into open polylines instead
					// of polygons.
					if (!polyA.closed && mode == OPR_DIFF)
					{
						// The kept pieces are chained from FREE, so their classification flags are cleared.
						for (int k = 0; k < positionsA.Count; k++) positionsA[k] = MATCH_FREE;
						resultPolys = _polylinesMargin(curvesA, positionsA);
					}
					else
					{
						// Bのカーブを加える
						for (int i = 0; i < curvesB.Count; i++)
						{
							curvesA.Add(curvesB[i]);
						}

						// Ge2dMakePolygon.Min assembles outlines from the kept pieces of both
						// inputs; the result is normalized only when it is non-null.
						resultPolys = Ge2dMakePolygon.Min(curvesA);

						if (resultPolys != null)
						{
							resultPolys = GeFunction.NormalizePolyPolygon(resultPolys);
						}
					}
					break;
			}

			// An empty list becomes null, so callers get null both for no overlap and for nothing
			// left.
			if (resultPolys != null && resultPolys.Count >= 1)
			{
				return resultPolys;
			}
			return null;
		}

		/// <summary>
		///  get a position of the share curves. 1999.6.16
		/// </summary>
		private static void _curvesPosition(Ge2dPolyline tPolyA, Ge2dPolyline tPolyB,
									  List<Ge2dCurve> rCurves, List<byte> rsPositions, int mode)
		{
			double tol = Tolerance2.Tol;

			for (int i = 0; i < rCurves.Count; i++)
			{
				Ge2dCurve curve0 = rCurves[i];
				Ge2dPoint mp = curve0.middlePoint;
				Ge2dPoint p0 = mp;
				byte position;
				int stat;
				// Each piece is labelled by its midpoint against the other polygon; A and B get
				// different bits so both lists can be ORed together.
				stat = Ge2dInside.Test(mp, tPolyB);
				switch (stat)
				{
					case TEST_OUTSIDE:
						position = (mode != 0) ? MATCH_OUT_B : MATCH_OUT_A;
						break;
					case TEST_INSIDE:
						position = (mode != 0) ? MATCH_B : MATCH_A;
						break;
					default:
						// For A's pieces on B's boundary, a point 2·tol to the left of the chord
						// (angle + π/2) is tested in both polygons; the same state in both gives
						// SAME, different states give REVERSE.
						if (mode == 0)
						{
							double a = (curve0.endPoint - curve0.startPoint).unitVector().angleFromXAxis();
							p0.polar(a + Math.PI * 0.5, tol * 2.0);
							int stat0, stat1;
							stat0 = Ge2dInside.Test(p0, tPolyA);
							stat1 = Ge2dInside.Test(p0, tPolyB);
							position = (stat0 != stat1) ? MATCH_REVERSE : MATCH_SAME;
						}
						else
						{
							position = MATCH_ON;
						}
						break;
				}
				rsPositions.Add(position);
			}
		}

		/// <summary>
		/// match curve position.
		/// </summary>
		private static int _matchCurves(List<byte> rsPositionA, List<byte> rsPositionB)
		{
			// m gathers every label bit from both lists; the tests below run in order, so the
			// first that matches decides.
			byte m = 0;

			for (int i = 0; i < rsPositionA.Count; i++)
			{
				m |= rsPositionA[i];
			}

			if (rsPositionB != null)
			{
				for (int i = 0; i < rsPositionB.Count; i++)
				{
					m |= rsPositionB[i];
				}
			}

			// No piece is inside the other shape and no edge is shared in the same direction.
			// Example: squares [0,1]² and [1,2]×[0,1], both counter-clockwise: A's shared piece is
			// REVERSE (4|64 with B's 16|1), giving TOUCH.
			if ((m & (MATCH_A | MATCH_B | MATCH_SAME)) == 0)
			{
				return ((m & MATCH_REVERSE) != 0) ? TOUCH : NO_MATCH;
			}
			// Only same-direction shared pieces remain (B's ON bit is never tested), so the
			// outlines coincide.
			if ((m & (MATCH_A | MATCH_OUT_A | MATCH_B | MATCH_OUT_B | MATCH_REVERSE)) == 0)
			{
				return SAME;
			}
			// Example: B within A gives A pieces OUT_A (4) and B pieces MATCH_B (8); m = 12 has
			// none of 2, 16 or 64.
			if ((m & (MATCH_A | MATCH_OUT_B | MATCH_REVERSE)) == 0)
			{
				return B_INSIDE_A;
			}
			// Example: A within B gives MATCH_A (2) and OUT_B (16), m = 18; the tests above fail
			// and 18 & (4|8|64) = 0, so the result is A_INSIDE_B.
			if ((m & (MATCH_OUT_A | MATCH_B | MATCH_REVERSE)) != 0)
			{
				return PARTIAL;
			}
			return A_INSIDE_B;
		}

		/// <summary>
		/// 比較条件に付かないカーブを削る 1999.6.17 .
		/// </summary>
		private static void _curvesMatch(List<Ge2dCurve> rCurves, List<byte> rsPositions, int mode)
		{
			byte flg;
			int i;
			// Difference keeps A outside B, B inside A and A's edges shared in the opposite
			// direction. Union keeps both outer parts and same-direction shared edges. Other modes
			// keep both inner parts and same-direction shared edges.
			for (i = 0; i < rsPositions.Count; i++)
			{
				flg = rsPositions[i];
				switch (mode)
				{
					case OPR_DIFF:
						if (flg == MATCH_OUT_A || flg == MATCH_B || flg == MATCH_REVERSE)
						{
							continue;
						}
						break;
					case OPR_UNION:
						if (flg == MATCH_OUT_A || flg == MATCH_OUT_B || flg == MATCH_SAME)
						{
							continue;
						}
						break;
					default:
						if (flg == MATCH_A || flg == MATCH_B || flg == MATCH_SAME)
						{
							continue;
						}
						break;
				}
				// Removal shifts the next element into slot i, so i steps back to examine it;
				// curves and labels are removed together to stay aligned.
				rCurves.RemoveAt(i);
				rsPositions.RemoveAt(i);
				i = i - 1;
			}
		}

		/// <summary>
		/// curve positions.
		/// </summary>
		private static int _curvesMatch(
			List<Ge2dCurve> curvesA, List<byte> curvesAPosition,
			List<Ge2dCurve> curvesB, List<byte> curvesBPosition,
			int mode, int result)
		{
			// PARTIAL always goes to piece filtering; for other relations the answer is mostly
			// picked from the whole inputs.
			if (result != PARTIAL)
			{
				switch (mode)
				{
					case OPR_DIFF:
						// B wholly inside A goes to piece filtering, which keeps A's outline and
						// B's outline as the cut.
						if (result == B_INSIDE_A)
						{
							break;
						}
						// Apart or touching leaves A unchanged; SAME and A_INSIDE_B remove A
						// entirely.
						return (result == NO_MATCH || result == TOUCH) ? OUT_A : NOTHING;
					case OPR_UNION:
						// Touching outlines are merged piecewise, so the shared edge drops out.
						if (result == TOUCH)
						{
							break;
						}
						if (result == NO_MATCH)
						{
							return OUT_BOTH;
						}
						// When one shape is inside the other, the outer one is returned; SAME and
						// B_INSIDE_A give A.
						return (result == A_INSIDE_B) ? OUT_B : OUT_A;
					default:
						if (result == NO_MATCH || result == TOUCH)
						{
							return NOTHING;
						}
						// Apart or touching gives nothing; one inside the other gives the inner
						// one, and SAME gives A.
						return (result == B_INSIDE_A) ? OUT_B : OUT_A;
				}
			}

			// B's labels are null when A is open, so then only A is filtered.
			_curvesMatch(curvesA, curvesAPosition, mode);
			if (curvesBPosition != null)
			{
				_curvesMatch(curvesB, curvesBPosition, mode);
			}
			return OUT_MERGE;
		}

		/// <summary>
		/// つながるカーブをポリラインにする.
		/// </summary>
		private static List<Ge2dPolyline> _polylinesMargin(List<Ge2dCurve> curves, List<byte> curvePositions)
		{
			Ge2dCurve curve0;
			Ge2dPoint start = default(Ge2dPoint);
			Ge2dPoint end = default(Ge2dPoint);

			List<Ge2dPolyline> resultPolys;
			resultPolys = new List<Ge2dPolyline>(1);

			List<Ge2dPoint> lstPts;
			List<VertexType> lstTypes;

			lstPts = new List<Ge2dPoint>(10);
			lstTypes = new List<VertexType>(10);

			// _prMarginCurve supplies a free piece with a loose end, oriented so that start is
			// that end; each pass of the outer loop builds one open polyline from it.
			curve0 = _prMarginCurve(ref start, ref end, curves, curvePositions);
			if (curve0 != null)
			{
				do
				{
					lstPts.Add(start);
					lstTypes.Add(GePolygon.VERTEX_LINE);
					Ge2dCurve c0;
					// An arc is stored as start, midpoint flagged VERTEX_ARC_MID, then end; a line
					// only as its two ends.
					if (curve0.isCircle())
					{
						Ge2dPoint mp = curve0.middlePoint;
						lstPts.Add(mp);
						lstTypes.Add(GePolygon.VERTEX_ARC_MID);
					}
					lstPts.Add(end);
					lstTypes.Add(GePolygon.VERTEX_LINE);

					// 次のマージン
					c0 = _nextLinkCurve(end, ref start, curves, curvePositions, 1);
					// start now holds the far end of the piece joined at end, and that piece is
					// marked LINK so it can't be used twice.
					if (c0 != null)
					{
						do
						{
							if (c0.isCircle())
							{
								Ge2dPoint mp = c0.middlePoint;
								lstPts.Add(mp);
								lstTypes.Add(GePolygon.VERTEX_ARC_MID);
							}
							// Each joined piece adds only its far end (after its arc midpoint),
							// because its near end is the last point already added.
							lstPts.Add(start);
							lstTypes.Add(GePolygon.VERTEX_LINE);
							end = start;
							c0 = _nextLinkCurve(start, ref start, curves, curvePositions, 1);
						}
						while (c0 != null);
					}

					// Each chain becomes an open polyline (false), then the buffers are cleared
					// for the next one.
					resultPolys.Add(new Ge2dPolyline(lstPts.ToArray(), lstTypes.ToArray(), false));

					lstPts.Clear();
					lstTypes.Clear();

					/* next */
					curve0 = _prMarginCurve(ref start, ref end, curves, curvePositions);
				}
				while (curve0 != null);
			}

			if (resultPolys.Count < 1)
			{
				return null;
			}
			return resultPolys;
		}

		private static Ge2dCurve _prMarginCurve(ref Ge2dPoint startPt, ref Ge2dPoint endPt,
					List<Ge2dCurve> curves, List<byte> curvePositions)
		{
            // Looks for a free piece with at least one end that touches no other free piece;
            // pieces with both ends connected are passed over, so a loop with no loose end
            // produces no polyline.
            for (int i = 0; i < curves.Count; i++)
			{
				if (curvePositions[i] != MATCH_FREE)
				{
					continue;
				}
				Ge2dCurve curve = curves[i];
				Ge2dPoint pt0, pt1;
				pt0 = curve.startPoint;
				pt1 = curve.endPoint;
				// The piece is marked LINK during the probes so it doesn't find itself at its own
				// ends; the mark stays if the piece is returned and is undone otherwise.
				curvePositions[i] = MATCH_LINK;
				Ge2dPoint tmp = default(Ge2dPoint);

				// A loose start returns the piece as it is; a loose end returns it reversed, with
				// startPt and endPt swapped.
				if (_nextLinkCurve(pt0, ref tmp, curves, curvePositions, 0) == null)
				{
					startPt = pt0;
					endPt = pt1;
					return curve;
				}
				if (_nextLinkCurve(pt1, ref tmp, curves, curvePositions, 0) == null)
				{
					startPt = pt1;
					endPt = pt0;
					return curve;
				}
				curvePositions[i] = MATCH_FREE;
			}
			return null;
		}

		/// <summary>
		/// 指定点でつながる次のカーブ 二次元 1989.7.3.
		/// mode 0:最初のカーブ 1:カーブをつなげる
		/// </summary>
		private static Ge2dCurve _nextLinkCurve(Ge2dPoint pt0, ref Ge2dPoint endPt,
					List<Ge2dCurve> curves, List<byte> curvePositions, int mode)
		{
			double tol = Tolerance2.Tol;

			// The first free piece in list order that matches wins, so at a branch with several
			// free pieces the earliest one is followed.
			for (int i = 0; i < curves.Count; i++)
			{
				// find
				if (curvePositions[i] != MATCH_FREE)
				{
					continue;
				}
				Ge2dCurve curve;
				Ge2dPoint sp, ep;
				curve = curves[i];

				sp = curve.startPoint;
				ep = curve.endPoint;

				// Ends match within Tolerance2.Tol, and the start is checked first; endPt receives
				// the opposite end, so the chain continues from there.
				if (sp.distance(ref pt0) < tol)
				{
					endPt = ep;
				}
				else if (ep.distance(ref pt0) < tol)
				{
					endPt = sp;
				}
				else
				{
					continue;
				}

				// mode 0 only probes for a neighbour and leaves the labels unchanged; mode 1
				// claims the piece.
				if (mode == 1)
				{
					curvePositions[i] = MATCH_LINK;
				}
				return curve;
			}
			return null;
		}
    }
}
