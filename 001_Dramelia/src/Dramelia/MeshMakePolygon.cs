/*
 * Turns a set of mesh vertices and edges into closed vertex loops by projecting them to 2D with a
 * matrix and tracing the faces of the resulting planar graph. Vertices become Vertex records
 * holding 2D points, and edges become Edge records holding vertex indices. Each vertex then gets
 * its incident edges sorted by outgoing angle. Dangling edges are pruned, and loops are walked by
 * taking, at each vertex, the next edge in its angular order, while each Edge's two flags record
 * which directions have been used. Min and Max then keep only the loops whose 2D outline is not
 * clockwise or is clockwise.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Dramelia{
	public class MeshMakePolygon{
		/// <summary>
		/// Working copy of one mesh edge: sNode and eNode index the Vertex list, curve is the edge
		/// transformed into 2D, and sFlag or eFlag becomes 1 once the edge has been walked starting
		/// from sNode or from eNode.
		/// </summary>
		public class Edge{
			public Ge3dMeshEdge item;
			public int sNode;
			public int eNode;
			public int sFlag;
			public int eFlag;
			public Ge2dCurve curve;
		};
		/// <summary>
		/// Projected vertex; edges holds the Edge-list indices of every edge ending here, filled by
		/// compEdges.
		/// </summary>
		public class Vertex{
			public Ge3dMeshVertex item;
			public Ge2dPoint point;
			public List<int> edges;
		};
		private MeshMakePolygon(){
		}
		/// <summary>
		/// Keeps the traced loops whose 2D polyline is not clockwise. pols and polys are parallel
		/// lists, so index i refers to the same loop in both. Returns null when no loop closes.
		/// </summary>
		public static List<List<Ge3dMeshVertex>> Min( List<Ge3dMeshVertex> vTable, List<Ge3dMeshEdge> eTabl, Ge3dMeshEdge edge, Ge3dMatrix mWL){
			List<Ge2dPolyline> pols=null;
			List<List<Ge3dMeshVertex>> polys=MeshMakePolygon.makePolygons( vTable, eTabl, edge, mWL, ref pols );
			if ( polys != null ){
				int count=polys.Count;
				List<List<Ge3dMeshVertex>> res=new List<List<Ge3dMeshVertex>>( count );
				for ( int i=0; i<count; i++ ){
					if ( !pols[i].isClockwise() ){
						res.Add( polys[i] );
					}
				}
				return res;
			}
			return null;
		}
		/// <summary>
		/// Same as Min, but keeps the clockwise loops.
		/// </summary>
		public static List<List<Ge3dMeshVertex>> Max( List<Ge3dMeshVertex> vTable, List<Ge3dMeshEdge> eTable, Ge3dMeshEdge edge, Ge3dMatrix mWL){
			List<Ge2dPolyline> pols=null;
			List<List<Ge3dMeshVertex>> polys=MeshMakePolygon.makePolygons( vTable, eTable, edge, mWL, ref pols );
			if ( polys != null ){
				int count=polys.Count;
				List<List<Ge3dMeshVertex>> res=new List<List<Ge3dMeshVertex>>( count );
				for ( int i=0; i<count; i++ ){
					if ( pols[i].isClockwise() ){
						res.Add( polys[i] );
					}
				}
				return res;
			}
			return null;
		}
		/// <summary>
		/// Order matters: compEdges needs the vertex list to resolve endpoints, compTableEdges
		/// needs both tables, and pruning must finish before tracing so that walks do not run into
		/// dead ends.
		/// </summary>
		private static List<List<Ge3dMeshVertex>> makePolygons( List<Ge3dMeshVertex> vTable, List<Ge3dMeshEdge> eTable, Ge3dMeshEdge edge, Ge3dMatrix mWL, ref List<Ge2dPolyline> pols ){
			int cnt=vTable.Count;
			List<Vertex> vertices=new List<Vertex>( cnt );
			MeshMakePolygon.compVertexes( vTable, vertices, mWL );
			List<Edge> edgeTable=new List<Edge>( cnt );
			MeshMakePolygon.compEdges( eTable, vertices, edgeTable, mWL );
			MeshMakePolygon.setEdgeOrder( vertices, edgeTable );
			List<List<int>> tEdges=new List<List<int>>( cnt );
			MeshMakePolygon.compTableEdges( vertices, edgeTable, tEdges );
			while ( MeshMakePolygon.erase1Line( edgeTable, tEdges ) ) ;
			return MeshMakePolygon.makePolygons( edge, vertices, edgeTable, tEdges, ref pols );
		}
		/// <summary>
		/// Only asserts, in debug builds, that no two Edge records join the same pair of vertices
		/// in either direction; it changes nothing.
		/// </summary>
		static void setEdgeOrder( List<Vertex> vTable, List<Edge> eTable ){
			int eCount=eTable.Count;
			for ( int i=0; i<eCount; i++ ){
				Edge eI=eTable[i];
				for ( int j=i+1; j<eCount; j++ ){
					Edge eJ=eTable[j];
					if ( (eI.sNode == eJ.sNode && eI.eNode == eJ.eNode) ||
							(eI.sNode == eJ.eNode && eI.eNode == eJ.sNode) ){
						Debug.Assert( false );
					}
				}
			}
		}
		/// <summary>
		/// Removes each edge hanging from a vertex with exactly one remaining edge from both
		/// endpoint lists and marks both its directions used, so no walk starts on it. Returns true
		/// if this pass removed anything.
		/// </summary>
		static bool erase1Line( List<Edge> eTable, List<List<Int32>> tEdges ){
			List<int> ti;
			Edge eOther;
			int ei, sIndex, eIndex;
			List<int> otherTi;
			int otherIndex;
			bool ret=false;
			int tCount=tEdges.Count;
			for ( sIndex=0; sIndex < tCount; sIndex++ ){
				ti=tEdges[sIndex];
				if ( ti != null && ti.Count == 1 ){
					ei=ti[0];
					eOther=eTable[ei];
					eOther.sFlag=1;
					eOther.eFlag=1;
					eTable[ei]=eOther;
					otherTi=tEdges[eOther.sNode];
					eIndex=otherTi.IndexOf( ei );
					if ( eIndex >= 0 ){
						otherTi.RemoveAt( eIndex );
					}
					ti=tEdges[eOther.eNode];
					otherIndex=ti.IndexOf( ei );
					if ( otherIndex >= 0 ){
						ti.RemoveAt( otherIndex );
					}
					ret=true;
				}
			}
			return ret;
		}
		/// <summary>
		/// Traces loops until no start edge remains. Each loop starts at sIndex, steps to
		/// startIndex, and at each vertex turns onto the edge that follows the arriving one in that
		/// vertex's angular list.
		/// </summary>
		static List<List<Ge3dMeshVertex>> makePolygons( Ge3dMeshEdge sedge, List<Vertex> vTable, List<Edge> eTable, List<List<Int32>> tEdges, ref List<Ge2dPolyline> pols ){
			int sIndex=-1;
			int startIndex=0;
			int count;
			pols=new List<Ge2dPolyline>();
			List<List<Ge3dMeshVertex>> polys=new List<List<Ge3dMeshVertex>>();
			List<Ge3dMeshVertex> poly=new List<Ge3dMeshVertex>( 10 );
			List<Ge2dPoint> ply=new List<Ge2dPoint>( 10 );
			int pPosNow;
			int flist;
			Edge g_EWork;
			int eEnd;
			bool closed;
			while ( true ){
				// When a preferred mesh edge is given, its unused direction is tried first; once
				// that fails, the general search picks any unused direction.
				if ( sedge == null ){
					flist=MeshMakePolygon.startEdge( vTable, eTable, tEdges, ref sIndex, ref startIndex );
				} else{
					flist=MeshMakePolygon.startEdge( sedge, eTable, tEdges, ref sIndex, ref startIndex );
					if ( flist < 0 ){
						flist=MeshMakePolygon.startEdge( vTable, eTable, tEdges, ref sIndex, ref startIndex );
					}
				}
				if ( flist < 0 ){
					break;
				}

				poly.Add( vTable[sIndex].item );
				ply.Add( vTable[sIndex].point );
				pPosNow=flist;
				closed=false;
				while ( true ){
					poly.Add( vTable[startIndex].item );
					ply.Add( vTable[startIndex].point );
					// Example: if the current vertex lists edges [4, 7, 2] and the walk arrived on
					// 7, it leaves on 2; arriving on 2 wraps round to 4.
					pPosNow=MeshMakePolygon.getEdgeInList( startIndex, pPosNow, tEdges );
					g_EWork=eTable[pPosNow];
					// Marks only the direction actually walked, so the same edge can still be
					// walked once in the opposite direction by the neighbouring loop.
					eEnd=g_EWork.sNode;
					if ( eEnd == startIndex ){
						startIndex=g_EWork.eNode;
						g_EWork.sFlag=1;
					} else{
						startIndex=eEnd;
						g_EWork.eFlag=1;
					}
					eTable[pPosNow]=g_EWork;
					// Guards against a walk that never returns: with 5 vertices it stops once 10
					// points are collected, leaving closed false.
					count=vTable.Count * 2;
					if ( ply.Count >= count ){
						break;
					}
					if ( startIndex == sIndex ){
						closed=true;
						break;
					}
				}
				// An open walk is discarded. A closed one holds each visited vertex once, because
				// the start vertex is not added again on return.
				if ( !closed ){
					poly.Clear();
				}
				// Loops of two vertices, such as going out and back along one edge, are dropped.
				if ( poly.Count > 2 ){
					polys.Add( poly );
					pols.Add( new Ge2dPolyline( ply.ToArray(), true ) );
				}
				// Needs a fresh list because the previous one is now stored in polys, whereas ply
				// has already been copied into the polyline and can be cleared.
				poly=new List<Ge3dMeshVertex>( 10 );
				ply.Clear();
			}
			if ( polys.Count < 1 ){
				pols=null;
				return null;
			}
			return polys;
		}
		/// <summary>
		/// Returns the edge following eIndex in vertex vIndex's list, wrapping to the first entry,
		/// or -1 if eIndex is not in that list.
		/// </summary>
		static int getEdgeInList( int vIndex, int eIndex, List<List<Int32>> tEdges ){
			List<int> pEdges=tEdges[vIndex];
			int sPos=pEdges.IndexOf( eIndex );
			if ( sPos >= 0 ){
				if ( sPos < pEdges.Count - 1 ){
					return pEdges[sPos + 1];
				} else{
					return pEdges[0];
				}
			}
			return -1;
		}
		/// <summary>
		/// Adds one entry per vertex in vertex order, so tEdges is indexed like vTable; a vertex
		/// without edges gets null.
		/// </summary>
		static void compTableEdges( List<Vertex> vTable, List<Edge> eTable, List<List<Int32>> tEdges ){
			int sNode, eNode, count, i, index, cnt;
			Edge pEdge;
			List<Ge2dPoint> pts;
			int eCount=eTable.Count;
			if ( eCount >= 1 ){
				Ge2dPoint pt1, pt2;
				YOrderComparer pred=new YOrderComparer();
				int _vFlag=GbSystemVariable.GetInt32( 8205 );
				pts=new List<Ge2dPoint>( eCount );
				Ge2dPoint pt1_;
				pt1_=new Ge2dPoint();
				pt2=new Ge2dPoint();
				for ( i=0; i<vTable.Count; i++ ){
					Ge2dCircle circle;
					Ge2dPoint centerPt;
					List<Int32> edges=null;
					List<int> pEs=vTable[i].edges;
					count=pEs.Count;
					if ( count > 0 ){
						for ( index=0; index < count; index++ ){
							pEdge=eTable[pEs[index]];
							sNode=pEdge.sNode;
							eNode=pEdge.eNode;
							// Orients the edge so that pt1 is this vertex and pt2 the far end.
							if ( i == eNode ){
								int temp=sNode;
								sNode=eNode;
								eNode=temp;
							}
							pt1=vTable[sNode].point;
							pt2=vTable[eNode].point;
							// For arc edges, the far end is replaced by the point divPoint returns
							// on the arc through the curve's middle point, so the angle is
							// measured toward the arc itself.
							if ( pEdge.curve.isCircle() ){
								centerPt=pEdge.curve.middlePoint;
								circle=Ge2dCircle.Arc( pt1, centerPt, pt2 );
								if ( circle != null ){
									pt2=circle.divPoint( _vFlag, false );
								}
							}
							// x carries the edge index and y the regulated angle, so sorting on y
							// orders the edges by direction.
							pt1_.x=pEs[index];
							pt1_.y=GeAngle.Regulate( pt1.angleFromXAxis( ref pt2 ) );
							pts.Add( pt1_ );
						}
						// Sorted ascending by angle and read back in reverse, so each list ends up
						// in descending angle order.
						pts.Sort( 0, count, pred );
						edges=new List<int>( count );
						for ( cnt=count - 1; cnt >= 0; cnt-- ){
							Ge2dPoint pt=pts[cnt];
							edges.Add( (int)pt.x );
						}
					}
					tEdges.Add( edges );
					pts.Clear();
				}
			}
		}
		/// <summary>
		/// Runs two passes: the first accepts only a side whose starting vertex has at most two
		/// edges, and the second accepts any unused side. Returns the edge index with sIndex and
		/// eIndex set, or -1 when nothing qualifies.
		/// </summary>
		static int startEdge( List<Vertex> vTable, List<Edge> eTable, List<List<Int32>> tEdges, ref int sIndex, ref int eIndex ){
			int times, index, count;
			int eNum=eTable.Count;
			times=0;
			while ( times < 2 ){
				for ( index=0; index < eNum; index++ ){
					count=MeshMakePolygon.startEdge( index, times, eTable, tEdges, ref sIndex, ref eIndex );
					if ( count >= 0 ){
						return count;
					}
				}
				times++;
			}
			return -1;
		}
		/// <summary>
		/// Tries the sNode side first, then the eNode side. In the restricted pass, an unused sNode
		/// side at a vertex with more than two edges returns -1 without trying the eNode side.
		/// </summary>
		static int startEdge( int index, int clearOut, List<Edge> eTable, List<List<Int32>> tEdges, ref int sindex, ref int eindex ){
			Edge pEdge;
			pEdge=eTable[index];
			if ( pEdge.sFlag == 0 ){
				if ( clearOut < 1 ){
					if ( tEdges[pEdge.sNode].Count > 2 ){
						return -1;
					}
				}
				pEdge.sFlag=1;
				sindex=pEdge.sNode;
				eindex=pEdge.eNode;
			} else if ( pEdge.eFlag == 0 ){
				if ( clearOut < 1 ){
					if ( tEdges[pEdge.eNode].Count > 2 ){
						return -1;
					}
				}
				pEdge.eFlag=1;
				sindex=pEdge.eNode;
				eindex=pEdge.sNode;
			} else{
				return -1;
			}
			eTable[index]=pEdge;
			return index;
		}
		/// <summary>
		/// Finds the Edge built from pEdge and starts from its sNode side, or from its eNode side
		/// once the sNode side is used, provided that vertex has at most two edges.
		/// </summary>
		static int startEdge( Ge3dMeshEdge pEdge, List<Edge> eTable, List<List<Int32>> tEdges, ref int sindex, ref int eindex ){
			Edge g_EWork;
			int index;
			int count=eTable.Count;
			for ( index=0; index < count; index++ ){
				g_EWork=eTable[index];
				if ( g_EWork.item == pEdge ){
					if ( g_EWork.sFlag == 0 ){
						if ( tEdges[g_EWork.sNode].Count <= 2 ){
							g_EWork.sFlag=1;
							sindex=g_EWork.sNode;
							eindex=g_EWork.eNode;
							eTable[index]=g_EWork;
							return index;
						}
					} else{
						if ( g_EWork.eFlag != 0 ){
							return -1;
						}
						if ( tEdges[g_EWork.eNode].Count <= 2 ){
							g_EWork.eFlag=1;
							sindex=g_EWork.eNode;
							eindex=g_EWork.sNode;
							eTable[index]=g_EWork;
							return index;
						}
					}
				}
			}
			return -1;
		}
		/// <summary>
		/// Skips null edges, repeats of the same edge object and edges whose endpoints are not in
		/// vTable. The curve is cloned before transformBy, so the transform acts on the copy.
		/// </summary>
		static void compEdges( List<Ge3dMeshEdge> eInput, List<Vertex> vTable, List<Edge> eTable, Ge3dMatrix mtx ){
			int sPos, ePos, count, i, j;
			Ge3dMeshEdge me;
			Edge edge;
			Ge3dCurve nurbsCurve;
			HashSet<GeGeometry> entable=new HashSet<GeGeometry>();
			count=eInput.Count;
			for ( i=0; i<count; i++ ){
				me=eInput[i];
				if ( me != null ){
					if ( entable.Contains( me ) == false ){
						sPos=MeshMakePolygon.index( me.startVertex, vTable );
						ePos=MeshMakePolygon.index( me.endVertex, vTable );
						if ( sPos >= 0 && ePos >= 0 ){
							edge=new Edge();
							edge.item=me;
							edge.sNode=sPos;
							edge.eNode=ePos;
							nurbsCurve=(Ge3dCurve)me.getCurve().Clone();
							nurbsCurve.transformBy( mtx );
							edge.curve=nurbsCurve.as2dCurve();
							eTable.Add( edge );
							// Records the new edge's index at both endpoints; compTableEdges reads
							// these lists.
							j=eTable.Count - 1;
							vTable[sPos].edges.Add( j );
							vTable[ePos].edges.Add( j );
							entable.Add( me );
						}
					}
				}
			}
		}
		/// <summary>
		/// Linear search comparing with ==; returns -1 when the vertex is absent.
		/// </summary>
		static int index( Ge3dMeshVertex vertex, List<Vertex> vertices ){
			int i, count;
			count=vertices.Count;
			for ( i=0; i<count; i++ ){
				if ( vertices[i].item == vertex ){
					return i;
				}
			}
			return -1;
		}
		/// <summary>
		/// Projects each mesh vertex with mtx and keeps the 2D point; its edges list starts empty,
		/// with capacity taken from edgeNumbers.
		/// </summary>
		static void compVertexes( List<Ge3dMeshVertex> vTable, List<Vertex> vertices, Ge3dMatrix mtx ){
			Vertex vertex;
			Ge3dMeshVertex me;
			Ge2dPoint ptd;
			Ge3dPoint pt;
			foreach( Ge3dMeshVertex vv in vTable ){
				me=vv;
				vertex=new Vertex();
				pt=me.point;
				pt.transformBy( mtx );
				vertex.item=me;
				ptd=(Ge2dPoint)pt;
				vertex.point=ptd;
				vertex.edges=new List<int>( me.edgeNumbers.Count );
				vertices.Add( vertex );
			}
		}
	}
}
/// <summary>
/// Orders points by y only, ascending; compTableEdges stores angles in y.
/// </summary>
internal class YOrderComparer : IComparer<Dramelia.Ge2dPoint>{
	public virtual int Compare( Dramelia.Ge2dPoint pt0, Dramelia.Ge2dPoint pt1 ){
		double y1;
		double y0=pt0.y;
		y1=pt1.y;
		if ( y0 > y1 ){
			return 1;
		}
		if ( y0 < y1 ){
			return -1;
		}
		return 0;
	}
}
