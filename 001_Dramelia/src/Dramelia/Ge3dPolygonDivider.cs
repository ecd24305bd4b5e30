/*
 * Splits a 3D polyline and its holes by a plane, and returns either the pieces on one side
 * (doDivide1Result, side 0, where the plane expression A·x+B·y+C·z+D is positive) or the pieces on
 * both sides (doDivide2Result). Each public method first caches the plane coefficients and the
 * tolerance. ClassifyPolygonWithInters then builds one flagged copy per loop in m_pPlgLst,
 * inserting crossing points and counting them in m_nIntersect. FormInteriorPlg chooses a case:
 * with fewer than two crossings the shape is kept whole or dropped, open polylines are cut into
 * runs, and closed ones are traced through the crossing list m_View. Holes that no crossing
 * touches are then reattached to the closed pieces that contain them.
 */
using Dramelia.StPL;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Dramelia
{
	public class Ge3dPolygonDivider
	{
		/// <summary>
		/// Input polyline; for hole j, loop j+1 is read from holes[j].
		/// </summary>
		private Ge3dPolyline m_pPlGeo;

		private Ge3dPlane m_pPlan;

		private double m_rFZero;

		/// <summary>
		/// Tolerance for on-plane and side tests, taken from Tolerance2.Tol on each divide call.
		/// </summary>
		private double m_rSmallVal;

		/// <summary>
		/// Plane coefficients A, B, C and D, copied from m_pPlan on each divide call and read by
		/// Tfrom3D.
		/// </summary>
		private double m_rKA;

		private double m_rKB;

		private double m_rKC;

		private double m_rKD;

		/// <summary>
		/// One entry for each vertex flagged Intersect across all loops; sorted along one axis,
		/// with Flag 0 meaning unused and 255 meaning already traced.
		/// </summary>
		private List<VertexRef> m_View;

		/// <summary>
		/// Flagged copies of the loops: index 0 is the outer loop and index i is hole i-1.
		/// </summary>
		private List<Ge3dPolyline> m_pPlgLst;

		/// <summary>
		/// Holes from which no crossing came that lie on the requested side, or null when there are
		/// none.
		/// </summary>
		private List<Ge3dPolyline> m_pPlgHoles;

		/// <summary>
		/// Holds holeCount + 1, the number of loops, not the number of holes.
		/// </summary>
		private int m_holeCnt;

		private int m_nIntersect;

		public Ge3dPolygonDivider(Ge3dPolyline poly, Ge3dPlane plane)
		{
			this.m_pPlGeo = poly;
			this.m_pPlan = plane;
		}

		public List<Ge3dPolyline> doDivide1Result()
		{
			this.m_rFZero = 1e-06;
			this.m_rSmallVal = Tolerance2.Tol;
			this.m_rKA = this.m_pPlan.NormalX;
			this.m_rKB = this.m_pPlan.NormalY;
			this.m_rKC = this.m_pPlan.NormalZ;
			this.m_rKD = this.m_pPlan.Offset;
			this.ClassifyPolygonWithInters();
			List<Ge3dPolyline> list = this.FormInteriorPlg(0);
			if (list == null)
			{
				return null;
			}
			// Walks backwards so that RemoveAt does not shift entries that have not been checked
			// yet.
			for (int i = list.Count - 1; i >= 0; i--)
			{
				if (list[i].pointCount < 2)
				{
					list.RemoveAt(i);
				}
			}
			if (list.Count < 1)
			{
				return null;
			}
			return list;
		}

		public List<Ge3dPolyline> doDivide2Result()
		{
			this.m_rFZero = 1e-06;
			this.m_rSmallVal = Tolerance2.Tol;
			this.m_rKA = this.m_pPlan.NormalX;
			this.m_rKB = this.m_pPlan.NormalY;
			this.m_rKC = this.m_pPlan.NormalZ;
			this.m_rKD = this.m_pPlan.Offset;
			this.ClassifyPolygonWithInters();
			List<Ge3dPolyline> list = this.FormInteriorPlg(0);
			// If side 0 yields nothing, only the side 1 pieces are kept.
			if (list == null)
			{
				list = new List<Ge3dPolyline>();
			}
			// Side 1 reuses the same classification; formInters rebuilds m_View, so the 255 marks
			// left by side 0 do not carry over.
			List<Ge3dPolyline> otherSide = this.FormInteriorPlg(1);
			if (otherSide != null)
			{
				list.AddRange(otherSide);
			}
			for (int i = list.Count - 1; i >= 0; i--)
			{
				if (list[i].pointCount < 2)
				{
					list.RemoveAt(i);
				}
			}
			if (list.Count < 1)
			{
				return null;
			}
			return list;
		}

		/// <summary>
		/// Plane expression; it is the signed distance scaled by the normal's length. Example:
		/// normal (0,0,1) with offset -2 and a point at z=5 gives 3, so the point is on side 0.
		/// </summary>
		private double Tfrom3D(ref Ge3dPoint point)
		{
			return point.y * this.m_rKB + point.x * this.m_rKA + point.z * this.m_rKC + this.m_rKD;
		}

		/// <summary>
		/// For each loop it walks edges k→k+1, and also last→first when the copy is closed,
		/// recording each start vertex with a flag; a crossing strictly inside an edge is inserted
		/// after it as an extra Intersect vertex. Example: the edge (0,0,-1)→(0,0,1) against z=0
		/// gives param 0.5, so (0,0,0) is inserted.
		/// </summary>
		private int ClassifyPolygonWithInters()
		{
			this.m_nIntersect = 0;
			Ge3dPolyline pGeo = this.m_pPlGeo;
			int loopCount = this.m_pPlGeo.holeCount + 1;
			this.m_holeCnt = loopCount;
			this.m_pPlgLst = new List<Ge3dPolyline>(loopCount);
			for (int i = 0; i < this.m_holeCnt; i++)
			{
				this.m_pPlgLst.Add(new Ge3dPolyline(null, true));
			}
			// Only the outer copy takes the source's closed flag; hole copies keep the value set
			// by their constructor.
			this.m_pPlgLst[0].closed = this.m_pPlGeo.closed;
			int pointCount = this.m_pPlGeo.pointCount;
			List<Ge3dPoint> points = new List<Ge3dPoint>(pointCount);
			List<VertexType> flags = new List<VertexType>(pointCount);
			double param = 0.0;
			Ge3dPoint crossPoint = default(Ge3dPoint);
			for (int j = 0; j < this.m_holeCnt; j++)
			{
				Ge3dPolyline target = this.m_pPlgLst[j];
				for (int k = 0; k < pointCount - 1; k++)
				{
					Ge3dLine segment = new Ge3dLine(ref pGeo.points[k], ref pGeo.points[k + 1]);
					points.Add(pGeo.points[k]);
					if (this.m_pPlan.intersectWith(segment, ref param))
					{
						crossPoint = segment.coordinatesAt(param);
						// A crossing at the start vertex flags that vertex instead of inserting a
						// duplicate point.
						if (crossPoint.Equals(ref pGeo.points[k], this.m_rSmallVal))
						{
							flags.Add(VertexType.Intersect);
							this.m_nIntersect++;
						}
						else
						{
							flags.Add(VertexType.Normal);
							// A crossing at the end vertex is skipped here, because that vertex is
							// tested as the start of the next edge.
							if (param > 0.0 && param < 1.0 && !crossPoint.Equals(ref pGeo.points[k + 1], this.m_rSmallVal))
							{
								points.Add(crossPoint);
								flags.Add(VertexType.Intersect);
								this.m_nIntersect++;
							}
						}
					}
					else if (Math.Abs(this.m_pPlan.distance(ref pGeo.points[k])) < this.m_rSmallVal)
					{
						flags.Add(VertexType.Intersect);
						this.m_nIntersect++;
					}
					else
					{
						flags.Add(VertexType.Normal);
					}
				}
				if (target.closed)
				{
					Ge3dLine closingSegment = new Ge3dLine(ref pGeo.points[pointCount - 1], ref pGeo.points[0]);
					points.Add(pGeo.points[pointCount - 1]);
					if (this.m_pPlan.intersectWith(closingSegment, ref param))
					{
						crossPoint = closingSegment.coordinatesAt(param);
						if (crossPoint.Equals(ref pGeo.points[pointCount - 1], this.m_rSmallVal))
						{
							flags.Add(VertexType.Intersect);
							this.m_nIntersect++;
						}
						else
						{
							flags.Add(VertexType.Normal);
							if (param > 0.0 && param < 1.0 && !crossPoint.Equals(ref pGeo.points[0], this.m_rSmallVal))
							{
								points.Add(crossPoint);
								flags.Add(VertexType.Intersect);
								this.m_nIntersect++;
							}
						}
					}
					else if (Math.Abs(this.m_pPlan.distance(ref pGeo.points[pointCount - 1])) < this.m_rSmallVal)
					{
						flags.Add(VertexType.Intersect);
						this.m_nIntersect++;
					}
					else
					{
						flags.Add(VertexType.Normal);
					}
				}
				else
				{
					// An open loop's last vertex is appended without a plane test and is always
					// flagged Normal.
					points.Add(pGeo.points[pointCount - 1]);
					flags.Add(VertexType.Normal);
				}
				// The lists are copied to arrays so they can be cleared and reused for the next
				// loop.
				target.points = points.ToArray();
				target.flags = flags.ToArray();
				points.Clear();
				flags.Clear();
				// Switches the source to hole j for the next pass; this expects holes to hold at
				// least holeCount entries.
				if (j < this.m_pPlGeo.holeCount)
				{
					pGeo = this.m_pPlGeo.holes[j];
					pointCount = pGeo.pointCount;
				}
			}
			return this.m_nIntersect;
		}

		/// <summary>
		/// Collects a reference with Flag 0 to every Intersect vertex in every loop and returns how
		/// many there are.
		/// </summary>
		private int formInters()
		{
			int loopCount = this.m_pPlgLst.Count;
			this.m_View = new List<VertexRef>(this.m_pPlgLst[0].pointCount);
			for (int i = 0; i < loopCount; i++)
			{
				Ge3dPolyline polyline = this.m_pPlgLst[i];
				int pointCount = polyline.pointCount;
				for (int j = 0; j < pointCount; j++)
				{
					if (polyline.flags[j] == VertexType.Intersect)
					{
						this.m_View.Add(new VertexRef(polyline, j, 0));
					}
				}
			}
			return this.m_View.Count;
		}

		private List<Ge3dPolyline> FormInteriorPlg(int side)
		{
			List<Ge3dPolyline> result = null;
			Ge3dPolyline plg = this.m_pPlgLst[0];
			bool closed = plg.closed;
			int pointCount = plg.pointCount;
			int intersectCount = this.m_nIntersect;
			double distance = 0.0;
			// With fewer than two crossings there is nothing to cut, so a single distance decides
			// whether the shape is kept.
			if (intersectCount < 2)
			{
				if (intersectCount == 0)
				{
					distance = this.m_pPlan.distance(ref plg.points[0]);
				}
				else
				{
					// Records the distance of each non-crossing vertex and stops at the first one
					// found from the third vertex on.
					int visited = 0;
					for (int i = 0; i < pointCount; i++)
					{
						visited++;
						if (plg.flags[i] != VertexType.Intersect)
						{
							distance = this.m_pPlan.distance(ref plg.points[i]);
							if (visited > 2)
							{
								break;
							}
						}
					}
					if (!closed && visited > 2)
					{
						return this.buildOpenPolygons(plg, side);
					}
				}
				// Distances within tolerance fail both tests, so a shape lying in the plane is
				// dropped from both sides.
				if ((side == 0 && distance > this.m_rSmallVal) || (side == 1 && -distance > this.m_rSmallVal))
				{
					result = new List<Ge3dPolyline>(1);
					Ge3dPolyline item = (Ge3dPolyline)this.m_pPlGeo.Clone();
					result.Add(item);
				}
			}
			else if (closed)
			{
				int count = this.formInters();
				if (count > 1)
				{
					// The sort axis is the one where the first two crossings differ most. Ties go
					// to X, and Y needs a strictly larger difference than both other axes.
					// Example: (0,0,0) and (3,4,0) give dy=4 > dx=3, so the list is sorted by Y.
					Ge3dPoint first = this.m_View[0].Point;
					Ge3dPoint second = this.m_View[1].Point;
					double dx = first.x - second.x;
					if (dx < 0.0)
					{
						dx = -dx;
					}
					double dy = first.y - second.y;
					if (dy < 0.0)
					{
						dy = -dy;
					}
					double dz = first.z - second.z;
					if (dz < 0.0)
					{
						dz = -dz;
					}
					if (dx >= dy && dx >= dz)
					{
						this.m_View.Sort(new XCoordinateComparer());
					}
					else if (dy > dx && dy > dz)
					{
						this.m_View.Sort(new YCoordinateComparer());
					}
					else
					{
						this.m_View.Sort(new ZCoordinateComparer());
					}
					// Finds the first crossing whose two neighbours are both ordinary vertices
					// lying on opposite sides; if the next neighbour is on the kept side, the
					// whole list is reversed in place. Only that first crossing is examined.
					for (int i = 0; i < count; i++)
					{
						VertexRef vertexRef = this.m_View[i];
						Ge3dPolyline pln = vertexRef.Polyline;
						int next = pln.nextPointIndex(vertexRef.Index);
						int prev = pln.prevPointIndex(vertexRef.Index);
						if (pln.flags[next] != VertexType.Intersect && pln.flags[prev] != VertexType.Intersect)
						{
							double nextDist = this.Tfrom3D(ref pln.points[next]);
							double prevDist = this.Tfrom3D(ref pln.points[prev]);
							bool flag;
							if (side == 0)
							{
								flag = nextDist > -this.m_rSmallVal;
							}
							else
							{
								flag = nextDist < this.m_rSmallVal;
							}
							bool flag2;
							if (side == 0)
							{
								flag2 = prevDist > -this.m_rSmallVal;
							}
							else
							{
								flag2 = prevDist < this.m_rSmallVal;
							}
							if (flag != flag2)
							{
								if (flag)
								{
									int half = count / 2;
									int high = count - 1;
									for (int low = 0; low < half; low++)
									{
										VertexRef value = this.m_View[low];
										this.m_View[low] = this.m_View[high];
										this.m_View[high] = value;
										high--;
									}
								}
								break;
							}
						}
					}
					// Holes are chosen only after tracing and are added only when some piece was
					// produced.
					result = this.BuildClosedPolygon(plg, count, side);
					if (result != null)
					{
						this.BuildSubPolygons(side);
						if (this.m_pPlgHoles != null)
						{
							foreach (Ge3dPolyline pln2 in result)
							{
								this.addHolesToPlg(pln2, side);
							}
						}
					}
				}
				else
				{
					Debug.Assert(false);
				}
			}
			else
			{
				return this.buildOpenPolygons(plg, side);
			}
			return result;
		}

		/// <summary>
		/// Collects runs of consecutive kept-side or Intersect vertices in order; a vertex on the
		/// other side ends the run, and the run is emitted if more than one point remains after
		/// normalizeEqualPoint. Example: values 2, 0 (Intersect), -1 give one run [2, 0] for side
		/// 0. Both global locks are held while the shared buffer is in use.
		/// </summary>
		private List<Ge3dPolyline> buildOpenPolygons(Ge3dPolyline plg, int side)
		{
			List<Ge3dPolyline> list = new List<Ge3dPolyline>(2);
			GbGraphicsWork gbGraphicsWork = GbGraphicsWork.Current();
			using (Lock @lock = new Lock(StObject.GlobalLocker))
			{
				using (Lock lock2 = new Lock(StObject.GlobalLocker2))
				{
					gbGraphicsWork.initialize();
					for (int i = 0; i < plg.pointCount; i++)
					{
						Ge3dPoint ge3dPoint = plg.points[i];
						VertexType vertexType = plg.flags[i];
						if (vertexType != VertexType.Intersect)
						{
							double dist = this.Tfrom3D(ref ge3dPoint);
							bool flag;
							if (side == 0)
							{
								flag = dist > -this.m_rSmallVal;
							}
							else
							{
								flag = dist < this.m_rSmallVal;
							}
							if (flag)
							{
								gbGraphicsWork.addPoint(ref ge3dPoint, vertexType);
								continue;
							}
							if (gbGraphicsWork.count > 1)
							{
								Ge3dPolyline ge3dPolyline = gbGraphicsWork._as3dPolygon(0, 0, gbGraphicsWork.count);
								ge3dPolyline.closed = false;
								ge3dPolyline.normalizeEqualPoint();
								if (ge3dPolyline.pointCount > 1)
								{
									list.Add(ge3dPolyline);
								}
							}
							// The buffer is reset even when the run was too short to emit.
							gbGraphicsWork.count = 0;
						}
						else
						{
							gbGraphicsWork.addPoint(ref ge3dPoint, VertexType.Intersect);
						}
					}
					// Emits the run that is still open when the polyline ends.
					if (gbGraphicsWork.count > 1)
					{
						Ge3dPolyline ge3dPolyline2 = gbGraphicsWork._as3dPolygon(0, 0, gbGraphicsWork.count);
						ge3dPolyline2.closed = false;
						ge3dPolyline2.normalizeEqualPoint();
						if (ge3dPolyline2.pointCount > 1)
						{
							list.Add(ge3dPolyline2);
						}
						gbGraphicsWork.count = 0;
					}
				}
			}
			if (list.Count <= 0)
			{
				return null;
			}
			return list;
		}

		/// <summary>
		/// Traces closed pieces starting at m_View[0], with index tracking the current crossing in
		/// sorted order. An ordinary vertex on the wrong side jumps to the next sorted crossing,
		/// with wraparound. Returning to the start with more than two points emits a piece and
		/// restarts at the first crossing whose Flag is still 0. The loop ends only when no such
		/// crossing remains.
		/// </summary>
		private List<Ge3dPolyline> BuildClosedPolygon(Ge3dPolyline plg, int n, int side)
		{
			List<Ge3dPolyline> list = new List<Ge3dPolyline>(2);
			GbGraphicsWork gbGraphicsWork = GbGraphicsWork.Current();
			using (Lock @lock = new Lock(StObject.GlobalLocker))
			{
				using (Lock lock2 = new Lock(StObject.GlobalLocker2))
				{
					gbGraphicsWork.initialize();
					int index = 0;
					Ge3dPolyline current = this.m_View[0].Polyline;
					int vertex = this.m_View[0].Index;
					Ge3dPolyline startPolyline = current;
					int startVertex = vertex;
					while (true)
					{
						if (current.flags[vertex] != VertexType.Intersect)
						{
							// The kept-side test accepts points within tolerance of the plane, so
							// crossings and near-plane points stay in the outline.
							double dist = this.Tfrom3D(ref current.points[vertex]);
							bool inside;
							if (side == 0)
							{
								inside = dist > -this.m_rSmallVal;
							}
							else
							{
								inside = dist < this.m_rSmallVal;
							}
							if (!inside)
							{
								index++;
								if (index >= n)
								{
									index = 0;
								}
								current = this.m_View[index].Polyline;
								vertex = this.m_View[index].Index;
								continue;
							}
							gbGraphicsWork.addPoint(ref current.points[vertex], current.flags[vertex]);
						}
						else
						{
							if (object.ReferenceEquals(current, startPolyline) && vertex == startVertex && gbGraphicsWork.count > 2)
							{
								this.buildSubPolygon(list, side);
								index = 0;
								while (index < n && this.m_View[index].Flag != 0)
								{
									index++;
								}
								if (index >= n)
								{
									break;
								}
								current = this.m_View[index].Polyline;
								vertex = this.m_View[index].Index;
								startPolyline = current;
								startVertex = vertex;
							}
							gbGraphicsWork.addPoint(ref current.points[vertex], current.flags[vertex]);
							// A crossing that was already used sends the trace to the next sorted
							// crossing; if that one is also used, the current piece is closed.
							if (this.m_View[index].Flag == 255)
							{
								index++;
								if (index >= n)
								{
									index = 0;
								}
								current = this.m_View[index].Polyline;
								vertex = this.m_View[index].Index;
								if (current.flags[vertex] != VertexType.Intersect || this.m_View[index].Flag != 255)
								{
									continue;
								}
								this.buildSubPolygon(list, side);
								index = 0;
								while (index < n && this.m_View[index].Flag != 0)
								{
									index++;
								}
								if (index >= n)
								{
									break;
								}
								current = this.m_View[index].Polyline;
								vertex = this.m_View[index].Index;
								startPolyline = current;
								startVertex = vertex;
								gbGraphicsWork.addPoint(ref current.points[vertex], current.flags[vertex]);
								continue;
							}
							// Marks the crossing as used so that later restarts skip it.
							this.m_View[index].Flag = 255;
						}
						Debug.Assert(index < n);
						VertexType vertexType = current.flags[vertex];
						vertex = current.nextPointIndex(vertex);
						// Two crossings in a row along the loop jump to the next sorted crossing,
						// so the piece follows the cut line instead of the loop.
						if (vertexType == VertexType.Intersect && current.flags[vertex] == VertexType.Intersect)
						{
							index++;
							if (index >= n)
							{
								index = 0;
							}
							current = this.m_View[index].Polyline;
							vertex = this.m_View[index].Index;
						}
						else if (current.flags[vertex] == VertexType.Intersect)
						{
							index = 0;
							while (index < n && (!object.ReferenceEquals(current, this.m_View[index].Polyline) || vertex != this.m_View[index].Index))
							{
								index++;
							}
						}
						Debug.Assert(index < n);
					}
				}
			}
			if (list.Count <= 0)
			{
				return null;
			}
			return list;
		}

		/// <summary>
		/// Emits the buffer only if some vertex lies beyond the tolerance on the kept side, so a
		/// piece lying in the plane is dropped. It returns true in that case even if
		/// normalizeEqualPoint leaves three or fewer points, and it always clears the buffer.
		/// </summary>
		private bool buildSubPolygon(List<Ge3dPolyline> pls, int side)
		{
			bool result = false;
			GbGraphicsWork gbGraphicsWork = GbGraphicsWork.Current();
			using (Lock @lock = new Lock(StObject.GlobalLocker))
			{
				using (Lock lock2 = new Lock(StObject.GlobalLocker2))
				{
					if (gbGraphicsWork.count > 2)
					{
						for (int i = 0; i < gbGraphicsWork.count; i++)
						{
							double dist = this.Tfrom3D(ref gbGraphicsWork.vertices[i]);
							bool flag;
							if (side == 0)
							{
								flag = dist > this.m_rSmallVal;
							}
							else
							{
								flag = dist < -this.m_rSmallVal;
							}
							if (flag)
							{
								result = true;
								Ge3dPolyline ge3dPolyline = gbGraphicsWork._as3dPolygon(0, 0, gbGraphicsWork.count);
								ge3dPolyline.normalizeEqualPoint();
								if (ge3dPolyline.pointCount > 2)
								{
									pls.Add(ge3dPolyline);
								}
								break;
							}
						}
					}
					gbGraphicsWork.count = 0;
				}
			}
			return result;
		}

		private void BuildSubPolygons(int side)
		{
			// Reset first so that holes chosen for the other side do not remain.
			this.m_pPlgHoles = null;
			if (this.m_pPlGeo.hasHole())
			{
				int count = this.m_pPlgLst.Count;
				if (count > 1)
				{
					this.m_pPlgHoles = new List<Ge3dPolyline>(count - 1);
					for (int i = 1; i < count; i++)
					{
						Ge3dPolyline ge3dPolyline = this.m_pPlgLst[i];
						VertexType[] flags = ge3dPolyline.flags;
						if (flags != null)
						{
							bool crossed = false;
							for (int j = 0; j < flags.Length; j++)
							{
								if (flags[j] == VertexType.Intersect)
								{
									crossed = true;
									break;
								}
							}
							if (crossed)
							{
								continue;
							}
							double dist = this.m_pPlan.distance(ref ge3dPolyline.points[0]);
							// Only the first point decides the side, with a strict comparison and
							// no tolerance.
							if ((side == 0 && dist > 0.0) || (side == 1 && dist < 0.0))
							{
								this.m_pPlgHoles.Add(ge3dPolyline);
							}
						}
					}
					if (this.m_pPlgHoles.Count < 1)
					{
						this.m_pPlgHoles = null;
					}
				}
			}
		}

		/// <summary>
		/// Maps a clone of the piece and each hole's first point through the transposed
		/// local-to-world matrix, then runs a 2D inside test; a hole is added when Ge2dInside.Test
		/// returns 1. Each hole is tested against each piece separately.
		/// </summary>
		private void addHolesToPlg(Ge3dPolyline pln, int side)
		{
			List<Ge3dPolyline> pGList = this.m_pPlgHoles;
			if (pGList != null)
			{
				int count = pGList.Count;
				if (count > 0)
				{
					Ge3dMatrix ge3dMatrix = pln.localToWorldMatrix().transposedCopy();
					Ge3dPolyline ge3dPolyline = (Ge3dPolyline)pln.Clone();
					ge3dPolyline.transformBy(ge3dMatrix);
					Ge2dPolyline rgn = new Ge2dPolyline(ge3dPolyline);
					for (int i = 0; i < count; i++)
					{
						Ge3dPoint ge3dPoint = this.m_pPlgHoles[i].points[0];
						ge3dPoint.transformBy(ge3dMatrix);
						if (Ge2dInside.Test((Ge2dPoint)ge3dPoint, rgn) == 1)
						{
							pln.addHole(this.m_pPlgHoles[i]);
						}
					}
				}
			}
		}
	}
}
