/*
 * Stores a polygon mesh as three linked lists: vertices, edges, and faces, where hole loops are
 * also kept in the face list. It can be built from curves, sweeps, solids, indexed face sets or
 * scene objects. Elements refer to each other only by list index, so every add, remove and
 * renumber goes through the add…List and remove…List methods, which keep each stored number equal
 * to a list position. Cached edge curves and face polylines, planes and areas are cleared whenever
 * vertex positions or smoothing change. Skin, block and joint matrices are applied to copies or
 * temporaries for rendering, bounds, grips and export. Cutting by a plane splits edges, inserts
 * edges on the plane, rebuilds faces, fixes face orientation, then heals collinear vertices and
 * drops unused ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Dramelia.StPL;

namespace Dramelia
{
	// メッシュ(Poly Line Mesh)モデルクラス
	public partial class Ge3dMesh : GeEntity, IGe3dEntity
	{
		/// <summary>
		/// Each registered vertex has an index equal to its position here, and edges and faces
		/// refer to vertices by that index. Changes must go through addVertexList and
		/// removeVertexList to keep the numbers right.
		/// </summary>
		private List<Ge3dMeshVertex> m_vertices;
		/// <summary>
		/// Indexed the same way as the vertex list. Vertices keep edge numbers into this list, and
		/// faces keep both edge numbers and loop numbers into the face list.
		/// </summary>
		private List<Ge3dMeshEdge> m_edges;
		/// <summary>
		/// Holds both outer faces and loop (hole) faces. Throughout the file, isFace() is what
		/// separates them.
		/// </summary>
		private List<Ge3dMeshFace> m_faces;
		private bool m_smooth;
		/// <summary>
		/// The setter ignores changes smaller than 1e-06, and only clears caches for it while
		/// smoothing is on.
		/// </summary>
		private double m_smoothAngle;
		/// <summary>
		/// When true, setSGTriangles keeps the existing face UVs instead of regenerating them from
		/// the material texture.
		/// </summary>
		private bool m_lockTextureCoords;

		public Ge3dMesh Duplicate()
		{
			return (Ge3dMesh)Clone();
		}

		/// <summary>
		/// MemberwiseClone is shallow. The result shares the same three List objects, and the
		/// elements in them, with this mesh, so edits through either mesh affect both.
		/// </summary>
		public Ge3dMesh clone()
		{
			return (Ge3dMesh)this.MemberwiseClone();
		}

		/// <summary>
		/// Starts empty, with smoothing on and a smoothing angle of zero.
		/// </summary>
		public Ge3dMesh()
		{
			m_vertices = new List<Ge3dMeshVertex>();
			m_edges = new List<Ge3dMeshEdge>();
			m_faces = new List<Ge3dMeshFace>();
			m_smooth = true;
			m_smoothAngle = 0.0;
			m_lockTextureCoords = false;
		}

		/// <summary>
		/// Each curve becomes one outer face built from its polyline segments. Each hole of that
		/// polyline becomes a loop face that is registered separately and attached to the outer
		/// face. An empty curve list gives an empty mesh.
		/// </summary>
		public static Ge3dMesh FromCurves(List<Ge3dCurve> curves, bool isMergeParallelFaces)
		{
			Ge3dMesh mesh = new Ge3dMesh();

			foreach (var curve in curves)
			{
				var poly = curve.asPolyline().asPolylineSegments();

				// 面を作る.
				var face = Module1.CreateFaceFromPolyline(mesh, poly);
				// Registering the face first assigns it the index that the edges store in the next
				// loop.
				mesh.addFaceList(face);
				
				// エッジに面を覚えさせる.
				foreach (var edge in face.getEdges())
				{
					// Edges record the numbers of the faces that use them. mergeParallelFaces,
					// healing and the orientation passes all rely on this adjacency.
					edge.addFaceList(face);
				}

				// 穴
				if (poly.hasHole())
				{
					for (int iLoop = 0; iLoop < poly.holes.Count; ++iLoop)
					{
						var holePoly = poly.holes[iLoop];

						// 穴の面
						var holeFace = Module1.CreateFaceFromPolyline(mesh, holePoly);
						mesh.addFaceList(holeFace);
						// The hole is its own entry in the face list and is also linked to its
						// outer face as a loop.
						face.addLoop(holeFace);

						// エッジに面を覚えさせる.
						foreach (var edge in holeFace.getEdges())
						{
							edge.addFaceList(holeFace);
						}
					}
				}
			}

			// Merging runs once, after every curve has produced its faces, so edges shared between
			// curves already know all of their faces.
			if (isMergeParallelFaces)
			{
				mesh.mergeParallelFaces();
			}

			return mesh;
		}

		public static Ge3dMesh FromSweep(Ge3dSweep sweep, bool isMergeParallelFaces)
		{
			return FromCurves(sweep.explode(), isMergeParallelFaces);
		}

		/// <summary>
		/// Builds one face per index array. Vertices come from createVertex, so points within
		/// Tolerance2.Tol of an existing vertex are reused. Edges come from createEdge, so a side
		/// shared by two polygons becomes one edge. Returns null when the set has no index arrays.
		/// </summary>
		public static Ge3dMesh FromIndexedFaceSet(Ge3dIndexedFaceSet faceSet, bool isMergeParallelFaces)
		{
			var indexPointses = faceSet.indexPoints;
			if (indexPointses == null)
			{
				return null;
			}
			var pnts = faceSet.points;
			var uvs = faceSet.textureCoords;

			var mesh = new Ge3dMesh();

			foreach (var indexPoints in indexPointses)
			{
				var count = indexPoints.Length;
				var edgeNumbers = new List<int>(count);
				var vertexNumbers = new List<int>(count);
				List<Ge2dPoint> uvPoints = null;
				if (uvs != null)
				{
					uvPoints = new List<Ge2dPoint>(count);
				}
				// Walks the polygon sides i→i+1, and the last side closes back to 0. For indices
				// [4,7,9] the sides are 4-7, 7-9 and 9-4.
				for (int i = 0; i < count; ++i)
				{
					int tn;
					if (i < count - 1)
					{
						tn = i + 1;
					}
					else
					{
						tn = 0;
					}

					var sv = mesh.createVertex(pnts[indexPoints[i]]);
					var ev = mesh.createVertex(pnts[indexPoints[tn]]);
					// Sides whose two points merged into one vertex are skipped, so no zero-length
					// edge is made. The vertex, edge and UV lists only grow together and stay
					// aligned. For indices [0,1,1,2] the side 1-1 is dropped, leaving three sides.
					if (sv != ev)
					{
						var edge = mesh.createEdge(sv, ev);
						vertexNumbers.Add(sv.index);
						edgeNumbers.Add(edge.index);
						if (uvs != null)
						{
							uvPoints.Add(uvs[indexPoints[i]]);
						}
					}
				}
				// Near-degenerate triangles are dropped using Heron's formula, with s as half the
				// perimeter. For the collinear points (0,0,0), (1,0,0), (2,0,0) the sides are 1, 1
				// and 2, s is 2, and 2·1·1·0 = 0, so the triangle is skipped. Polygons with any
				// other point count are not tested.
				if (count == 3)
				{
					Ge3dPoint p0 = pnts[indexPoints[0]];
					var pnt0 = p0;
					p0 = pnts[indexPoints[1]];
					Ge3dPoint p1 = p0;
					p0 = pnts[indexPoints[2]];
					Ge3dPoint p2 = p0;
					var width = pnt0.distance(ref p1);
					var height1 = p1.distance(ref p2);
					var height2 = p2.distance(ref pnt0);
					var s = (height1 + width + height2) * 0.5;
					if (Math.Sqrt((s - width) * s * (s - height1) * (s - height2)) < 1e-06)
					{
						continue;
					}
				}
				// The face is created with a null plane, from the vertex and edge numbers gathered
				// above.
				var face = new Ge3dMeshFace(vertexNumbers, edgeNumbers, null);
				mesh.addFaceList(face);

				// エッジに面を覚えさせる.
				foreach (var edge in face.getEdges())
				{
					edge.addFaceList(face);
				}
				if (uvs != null)
				{
					// UVs are stored as a closed polyline in the same order as the face's vertex
					// numbers.
					face.uvs = new Ge2dPolyline(uvPoints.ToArray(), true);
				}
			}

			// These go through the property setters, so changing smooth or smoothAngle clears the
			// caches of the faces just built.
			mesh.smooth = faceSet.smooth;
			mesh.smoothAngle = faceSet.smoothAngle;
			mesh.lockTextureCoords = faceSet.lockTextureCoords;

			if (isMergeParallelFaces)
			{
				mesh.mergeParallelFaces();
			}

			return mesh;
		}

		public static Ge3dMesh FromSolid(Ge3dOccSolid solid, bool isMergeParallelFaces)
		{
			return null;
		}

		public static Ge3dMesh FromSolid(Ge3dSolid solid, bool isMergeParallelFaces)
		{
			return FromCurves(solid.explode(), isMergeParallelFaces);
		}

		/// <summary>
		/// A topology object converts only when its geometry's runtime type is exactly Ge3dSolid; a
		/// subclass gives null. Indexed face sets take the index path. Anything else is flattened
		/// into curves by addCurvesRecurrent, and null is returned when no curve is found.
		/// </summary>
		public static Ge3dMesh FromGbObject(GbObject o, bool isMergeParallelFaces)
		{
			if (o.isTopology())
			{
				if (((GbGeometry)o).geometry.GetType() == typeof(Ge3dSolid))
				{
					return FromSolid(((GbGeometry)o).geometry as Ge3dSolid, isMergeParallelFaces);
				}
				return null;
			}
			else if (o.isIndexedFaceSet())
			{
				return FromIndexedFaceSet(((GbGeometry)o).geometry as Ge3dIndexedFaceSet, isMergeParallelFaces);
			}

			var curves = new List<Ge3dCurve>(100);

			addCurvesRecurrent(o, curves);

			if (curves.Count > 0)
			{
				return FromCurves(curves, isMergeParallelFaces);
			}

			return null;
		}

		public override GeometryType geometryType
		{
			get
			{
				return GeometryType.Mesh;
			}
		}
		// 頂点リスト
		public List<Ge3dMeshVertex> vertices
		{
			set
			{
				m_vertices = value;
			}
			get
			{
				return m_vertices;
			}
		}
		public List<Ge3dMeshEdge> edges
		{
			set
			{
				m_edges = value;
			}
			get
			{
				return m_edges;
			}
		}
		public List<Ge3dMeshFace> faces
		{
			set
			{
				m_faces = value;
			}
			get
			{
				return m_faces;
			}
		}
		public bool smooth
		{
			get
			{
				return m_smooth;
			}
			set
			{
				// Assigning the current value returns early, so redundant assignments keep the
				// caches.
				if (m_smooth == value)
				{
					return;
				}
				m_smooth = value;

				clearCache();
			}
		}
		public double smoothAngle
		{
			get
			{
				return m_smoothAngle;
			}
			set
			{
				// A change from 1.0 to 1.0000005 is below 1e-06 and leaves the old angle in place.
				// Larger changes clear caches only while smoothing is on.
				var delta = value - m_smoothAngle;

				if (Math.Abs(delta) > 1e-06)
				{
					m_smoothAngle = value;

					if (m_smooth)
					{
						clearCache();
					}
				}
			}
		}
		public override bool lockTextureCoords
		{
			get
			{
				return m_lockTextureCoords;
			}
			set
			{
				// Besides storing the flag, this pushes it through tempLockCoords to the texture
				// of the owning object, when both the object and the texture exist.
				m_lockTextureCoords = value;
				var obj = m_obj;
				if (obj != null)
				{
					var tex = ((GbEntity)obj).texture;
					if (tex != null)
					{
						tex.tempLockCoords = value;
					}
				}
			}
		}

		// 頂点を登録する.
		public void addVertexList(Ge3dMeshVertex v)
		{
			// An index of -1 marks an unregistered vertex, and only such vertices are appended, so
			// adding the same vertex twice is harmless. The new index is the list position; for
			// example, the fourth vertex gets 3.
			if (v.index == -1)
			{
				// 未登録
				v.index = m_vertices.Count;
				v.mesh = this;
				m_vertices.Add(v);
			}
		}

		// エッジを登録する.
		public void addEdgeList(Ge3dMeshEdge e)
		{
			// Uses the same rule as vertices: only edges with index -1 are appended, and they get
			// their list position.
			if (e.index == -1)
			{
				// 未登録
				e.index = m_edges.Count;
				e.mesh = this;
				m_edges.Add(e);
			}
		}

		// 面を登録する.
		public void addFaceList(Ge3dMeshFace f)
		{
			// Uses the same rule as vertices: only faces with index -1 are appended, and they get
			// their list position.
			if (f.index == -1)
			{
				// 未登録
				f.index = m_faces.Count;
				f.mesh = this;
				m_faces.Add(f);
				f.checkStartVertex();
			}
		}

		// 頂点の登録を解除する.
		public void removeVertexList(Ge3dMeshVertex v)
		{
			// Removes the vertex and shifts every stored vertex number above it down by one, in
			// vertices, edges and faces. Removing index 2 from five vertices turns 3 and 4 into 2
			// and 3, and an edge 1→4 into 1→3. Numbers equal to the removed index are left as they
			// are, so references to the vertex itself should be detached first. Vertices with a
			// negative index are ignored.
			var index = v.index;
			if (index < 0)
			{
				return;
			}

			m_vertices.RemoveAt(index);

			v.index = -1;

			foreach (var vv in m_vertices)
			{
				if (index < vv.index)
				{
					// この頂点より後ろだったら一つ番号を詰める.
					--vv.index;
				}
			}
			foreach (var e in m_edges)
			{
				if (index < e.startVertexNo)
				{
					--e.startVertexNo;
				}
				if (index < e.endVertexNo)
				{
					--e.endVertexNo;
				}
			}
			foreach (var f in m_faces)
			{
				var list = f.vertexNumbers;
				// この頂点より後ろだったら一つ番号を詰める.
				var count = list.Count;
				for (int i = 0; i < count; ++i)
				{
					if (index < list[i])
					{
						list[i] = list[i] - 1;
					}
				}
			}
		}

		// エッジの登録を解除する.
		public void removeEdgeList(Ge3dMeshEdge e)
		{
			// Renumbers the same way as removeVertexList, across the edge list, each vertex's edge
			// numbers and each face's edge numbers. Face numbers held on edges are not changed
			// here.
			var index = e.index;
			if (index < 0)
			{
				// まだ未登録だったらなにもしない.
				return;
			}

			m_edges.RemoveAt(index);

			e.index = -1;

			foreach (var ee in m_edges)
			{
				if (index < ee.index)
				{
					--ee.index;
				}
			}
			foreach (var v in m_vertices)
			{
				// この辺より後ろだったら一つ番号を詰める.
				var list = v.edgeNumbers;
				var count = list.Count;
				for (int iEdge = 0; iEdge < count; ++iEdge)
				{
					if (index < list[iEdge])
					{
						--list[iEdge];
					}
				}
			}
			foreach (var f in m_faces)
			{
				// この辺より後ろだったら一つ番号を詰める.
				var list = f.edgeNumbers;
				var count = list.Count;
				for (int iEdge = 0; iEdge < count; ++iEdge)
				{
					if (index < list[iEdge])
					{
						--list[iEdge];
					}
				}
			}
		}
		// 面の登録を解除する.
		public void removeFaceList(Ge3dMeshFace f)
		{
			// Renumbers face indices, parent numbers, loop numbers and the face numbers stored on
			// edges. Vertices hold no face numbers, so they are not visited.
			var index = f.index;
			if (index < 0)
			{
				return;
			}

			m_faces.RemoveAt(index);

			f.index = -1;

			foreach (Ge3dMeshFace ff in m_faces)
			{
				if (index < ff.index)
				{
					// この面より後ろだったら番号を一つ詰める.
					--ff.index;
				}
				if (index < ff.parentNo)
				{
					--ff.parentNo;
				}
				if (ff.loopNumbers != null)
				{
					var list = ff.loopNumbers;
					var count = list.Count;
					// この面より後ろだったら番号を一つ詰める.
					for (int iEdge = 0; iEdge < count; ++iEdge)
					{
						if (index < list[iEdge])
						{
							--list[iEdge];
						}
					}
				}
			}
			foreach (var e in m_edges)
			{
				// この面より後ろだったら番号を一つ詰める.
				var list = e.faceNumbers;
				var count = list.Count;
				for (int iEdge = 0; iEdge < count; ++iEdge)
				{
					if (index < list[iEdge])
					{
						--list[iEdge];
					}
				}
			}
		}

		/// <summary>
		/// Removes vertices that no edge uses. It runs from the end because each removal shifts the
		/// later indices down; walking forward would skip the vertex that moves into the freed
		/// slot.
		/// </summary>
		public void GC()
		{
			for (var i = m_vertices.Count - 1; i >= 0; --i)
			{
				if (m_vertices[i].edgeNumbers.Count == 0)
				{
					removeVertexList(m_vertices[i]);
				}
			}
		}
		/// <summary>
		/// Checks vertices, then edges, then faces, and returns false at the first element whose
		/// own linkTest fails.
		/// </summary>
		public bool linkTest()
		{
			foreach (var v in m_vertices)
			{
				if (!v.linkTest())
				{
					return false;
				}
			}
			foreach (var e in m_edges)
			{
				if (!e.linkTest())
				{
					return false;
				}
			}
			foreach (var f in m_faces)
			{
				if (!f.linkTest())
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Drops cached edge curves and face polylines, planes and areas, so they are rebuilt from
		/// vertex positions on next use. Call it after vertices move.
		/// </summary>
		public void clearCache()
		{
			foreach (var e in m_edges)
			{
				e.curve = null;
			}

			foreach (Ge3dMeshFace f in m_faces)
			{
				f.poly = null;
				f.plane = null;
				f.area = 0;
			}
		}

		// 複写後処理.
		public override StObject postCopy()
		{
			// Replaces the three lists with new lists of cloned elements that point at this mesh.
			// They are renumbered 0..n-1 in the original order, so the index-based
			// cross-references stay valid for the copy without remapping.
			var vertices = new List<Ge3dMeshVertex>(m_vertices.Count);
			foreach (Ge3dMeshVertex vertex in m_vertices)
			{
				Ge3dMeshVertex v = (Ge3dMeshVertex)vertex.Clone();
				v.mesh = this;
				v.index = vertices.Count;
				vertices.Add(v);
			}

			var edges = new List<Ge3dMeshEdge>(m_edges.Count);
			foreach (Ge3dMeshEdge edge in m_edges)
			{
				Ge3dMeshEdge e = (Ge3dMeshEdge)edge.Clone();
				e.mesh = this;
				e.index = edges.Count;
				edges.Add(e);
			}

			var faces = new List<Ge3dMeshFace>(m_faces.Count);
			foreach (Ge3dMeshFace face in m_faces)
			{
				Ge3dMeshFace f = (Ge3dMeshFace)face.Clone();
				f.mesh = this;
				f.index = faces.Count;
				faces.Add(f);
			}

			m_vertices = vertices;
			m_edges = edges;
			m_faces = faces;
			return this;
		}

		// 移動/回転/拡大縮小/鏡像.
		public override void transformBy(Ge3dMatrix m)
		{
			// Faces, edges and vertices are each transformed by their own method, in that order.
			// Unlike setGripPoints, this does not call clearCache.
			foreach (Ge3dMeshFace f in m_faces)
			{
				f.transformBy(m);
			}
			foreach (var e in m_edges)
			{
				e.transformBy(m);
			}
			foreach (var v in m_vertices)
			{
				v.transformBy(m);
			}
		}
		public override void transformBy(Ge2dMatrix m)
		{
			foreach (Ge3dMeshFace f in m_faces)
			{
				f.transformBy(m);
			}
			foreach (var e in m_edges)
			{
				e.transformBy(m);
			}
			foreach (var v in m_vertices)
			{
				v.transformBy(m);
			}
		}
		public override void translateBy(ref Ge3dPoint v)
		{
			foreach (Ge3dMeshFace f in m_faces)
			{
				f.translateBy(ref v);
			}
			foreach (var e in m_edges)
			{
				e.translateBy(ref v);
			}
			foreach (var p in m_vertices)
			{
				p.translateBy(ref v);
			}
		}
		public override void translateBy(ref Ge2dPoint v)
		{
			foreach (Ge3dMeshFace f in m_faces)
			{
				f.translateBy(ref v);
			}
			foreach (var e in m_edges)
			{
				e.translateBy(ref v);
			}
			foreach (var p in m_vertices)
			{
				p.translateBy(ref v);
			}
		}
		/// <summary>
		/// Works on a clone and leaves this mesh's vertices untouched. Each vertex with a skin
		/// matrix is moved by it; when a block matrix B exists, the skin S is first wrapped as
		/// Bᵀ·S·B. Edges touching moved vertices, if within the edge list's range, lose their
		/// cached curve. The faces on those edges lose their cached polyline, so only affected
		/// geometry is rebuilt.
		/// </summary>
		public override GeEntity applySkin()
		{
			var newMesh = (Ge3dMesh)Clone();
			var edge = new HashSet<int>();
			var face = new HashSet<int>();
			var count = m_vertices.Count;
			var blockMat = getBlockMatrix();
			Ge3dMatrix blockMatT = null;
			if (blockMat != null)
			{
				blockMatT = blockMat.transposedCopy();
			}
			for (var i = 0; i < count; i++)
			{
				var skin = getSkinMatrix(i);
				if (skin != null)
				{
					if (blockMat != null)
					{
						skin = blockMatT * skin * blockMat;
					}
					skin.applyToPoint(ref newMesh.m_vertices[i].point);
					foreach (var ei in newMesh.m_vertices[i].edgeNumbers)
					{
						if(newMesh.m_edges.Count > ei)
						{
							edge.Add(ei);
						}
					}
				}
			}
			var faceCount = newMesh.m_faces.Count;
			foreach (var ei in edge)
			{
				newMesh.m_edges[ei].curve = null;
				foreach (var fi in newMesh.m_edges[ei].faceNumbers)
				{
					if (faceCount > fi)
					{
						face.Add(fi);
					}
				}
			}
			foreach (var fi in face)
			{
				newMesh.m_faces[fi].poly = null;
			}
			return newMesh;
		}

		public override GeEntity unapplySkin()
		{
			// Mirrors applySkin but moves each vertex by the transposed, block-wrapped skin
			// matrix, with the same clearing of edge curves and face polylines.
			var newMesh = (Ge3dMesh)Clone();
			var count = m_vertices.Count;
			var edge = new HashSet<int>();
			var face = new HashSet<int>();
			var blockMat = getBlockMatrix();
			Ge3dMatrix blockMatT = null;
			if (blockMat != null)
			{
				blockMatT = blockMat.transposedCopy();
			}
			for (var i = 0; i < count; i++)
			{
				var skin = getSkinMatrix(i);
				if (skin != null)
				{
					if (blockMat != null)
					{
						skin = blockMatT * skin * blockMat;
					}
					skin.transpose();
					skin.applyToPoint(ref newMesh.m_vertices[i].point);
					foreach (var ei in newMesh.m_vertices[i].edgeNumbers)
					{
						edge.Add(ei);
					}
				}
			}
			foreach (var ei in edge)
			{
				newMesh.m_edges[ei].curve = null;
				foreach (var fi in newMesh.m_edges[ei].faceNumbers)
				{
					face.Add(fi);
				}
			}
			foreach (var fi in face)
			{
				newMesh.m_faces[fi].poly = null;
			}
			return newMesh;
		}

		// 3Dモデルか?
		public override bool is3d()
		{
			return true;
		}

		// メッシュか?
		public override bool isMesh()
		{
			return true;
		}

		// フィルタリング展開.
		public override void expand(GbGraphicsWork buffer, int startIndex, double tol)
		{
			// Holds both global locks while writing into the shared graphics buffer. A start index
			// of 0 resets the buffer. After each edge, the start index moves to the buffer's
			// current count, so the next edge appends after it.
			using (new Lock(StObject.GlobalLocker))
			using (new Lock(StObject.GlobalLocker2))
			{
				if (startIndex == 0)
				{
					buffer.initialize();
				}

				var count = m_edges.Count;
				for (var i = 0; i < count; ++i)
				{
					this.m_edges[i].expand(buffer, startIndex, tol);

					startIndex = buffer.count;
				}
			}
		}

		// 包絡領域.
		public virtual void boundingBox(Ge3dBox box, GbProjection projection)
		{
			// Each vertex is transformed as for display before it extends the box. The order is:
			// skin (block-wrapped if needed), then the joint matrix for this projection, then the
			// projection's view coordinate system unless the projection is Parallel2D.
			var count = m_vertices.Count;
			var blockMat = getBlockMatrix();
			Ge3dMatrix blockMatT = null;
			if (blockMat != null)
			{
				blockMatT = blockMat.transposedCopy();
			}

			var jMat = getJointMatrix(projection);
			for (var i = 0; i < count; ++i)
			{
				var point = this.m_vertices[i].point;
				var skin = getSkinMatrix(i);
				if (skin != null)
				{
					if (blockMat != null)
					{
						skin = blockMatT * skin * blockMat;
					}
					skin.applyToPoint(ref point);
				}
				if (jMat != null)
				{
					jMat.applyToPoint(ref point);
				}
				if (projection != null && projection.m_projectionType != ProjectionType.Parallel2D)
				{
					projection.m_vcs.applyToPoint(ref point);
				}
				box.addPoint(ref point);
			}
		}

		public virtual void boundingBox(Ge2dBox box)
		{
			// Uses the raw vertex positions, with no skin, joint or projection applied.
			foreach (Ge3dMeshVertex v in m_vertices)
			{
				box.addPoint(ref v.point);
			}
		}

		// デバッグログに頂点/線分/面を出力する.
		public void dump()
		{
			Trace.WriteLine("##### DUMP START #####");
			foreach (var v in m_vertices)
			{
				v.dump();
			}
			foreach (var e in m_edges)
			{
				e.dump();
			}
			foreach (var f in m_faces)
			{
				f.dump(0);
			}
			Trace.WriteLine("###### DUMP END ######");
		}

		// エクスプロード.
		public virtual List<Ge3dCurve> explode()
		{
			// Works on the skinned copy and returns one 3D polyline per outer face. Loop entries
			// are skipped, and a face whose polyline is null adds nothing.
			var mesh = (Ge3dMesh)applySkin();
			var fc = mesh.m_faces.Count;
			var curves = new List<Ge3dCurve>(fc);
			for (var i = 0; i < fc; ++i)
			{
				var f = mesh.m_faces[i];
				if (!f.isFace())
				{
					continue;
				}

				var poly = f.getPolyline3D();
				if (poly != null)
				{
					curves.Add(poly);
				}
			}
			return curves;
		}

		public virtual Ge3dMatrix localToWorldMatrix()
		{
			return null;
		}
		/// <summary>
		/// Reverses every entry in the face list, outer faces and loop faces alike.
		/// </summary>
		public override void reversed(bool withSkins)
		{
			// 裏側にする.
			foreach (var face in m_faces)
			{
				face.reversed();
			}
		}
		public override void reversed()
		{
			reversed(true);
		}

		public void setupTextureCoords(GbTexture texture)
		{
			// A null texture returns at once and leaves all UVs as they are.
			if (texture == null)
			{
				return;
			}
			// UVs are computed from the skinned copy m2 but stored on this mesh's face at the same
			// index, which relies on both face lists having the same order.
			var m2 = (Ge3dMesh)applySkin();
			var fc = m2.m_faces.Count;
			for (var i = 0; i < fc; ++i)
			{
				var f = m2.m_faces[i];
				if (!f.isFace())
				{
					continue;
				}

				// The face's UVs are cleared before any test, so a face whose polyline or local
				// matrix turns out null ends with no UVs.
				m_faces[i].uvs = null;
				
				var poly = f.getPolyline3D();
				if (poly == null)
				{
					continue;
				}

				var localToWorld = poly.localToWorldMatrix();
				if (localToWorld == null)
				{
					continue;
				}

				var uvs = texture.makeCoordinates(poly.points, localToWorld.w, false);

				m_faces[i].uvs = new Ge2dPolyline(uvs, true);

				// Each hole of the face polyline gets its own UV polyline, added as a hole of the
				// face's UVs.
				if (poly.hasHole())
				{
					for (int iLoop = 0; iLoop < poly.holes.Count; ++iLoop)
					{
						var holePoly = poly.holes[iLoop];

						uvs = texture.makeCoordinates(holePoly.points, localToWorld.w, false);

						m_faces[i].uvs.addHole(new Ge2dPolyline(uvs, true));
					}
				}
			}
		}

		// 三次元グリップ取得関数.
		public virtual Ge3dPoint[] getGripPoints()
		{
			// GC runs first so that edge-less vertices are dropped, and the grip array lines up
			// with the vertex list that setGripPoints later writes back. Each grip is the vertex
			// after the skin (block-wrapped) and then the joint matrix.
			GC();
			var vnum = m_vertices.Count;
			var p = new Ge3dPoint[vnum];
			var i = 0;
			foreach (var v in m_vertices)
			{
				p[i++] = v.point;
			}
			var jMat = getJointMatrix(null);
			var blockMat = getBlockMatrix();
			Ge3dMatrix blockMatT = null;
			if (blockMat != null)
			{
				blockMatT = blockMat.transposedCopy();
			}
			for (var i2 = 0; i2 < p.Length; ++i2)
			{
				var skin = getSkinMatrix(i2);
				if (skin != null)
				{
					if (blockMat != null)
					{
						skin = blockMatT * skin * blockMat;
					}
					skin.applyToPoint(ref p[i2]);
				}
				if (jMat != null)
				{
					jMat.applyToPoint(ref p[i2]);
				}
			}
			return p;
		}

		// 三次元グリップ設定関数.
		public virtual void setGripPoints(Ge3dPoint[] points, int[] flags)
		{
			// Undoes getGripPoints in reverse order: the transposed joint matrix is applied first,
			// then the transposed skin, and the result becomes the vertex position. The caller's
			// array is modified in place.
			var iN = m_vertices.Count;
			System.Diagnostics.Debug.Assert(iN == points.Length);
			var jMat = getJointMatrix(null);
			if (jMat != null)
			{
				jMat.transpose();
			}
			var blockMat = getBlockMatrix();
			Ge3dMatrix blockMatT = null;
			if (blockMat != null)
			{
				blockMatT = blockMat.transposedCopy();
			}
			for (var i = 0; i < iN; ++i)
			{
				if (jMat != null)
				{
					jMat.applyToPoint(ref points[i]);
				}
				var skin = getSkinMatrix(i);
				if (skin != null)
				{
					if (blockMat != null)
					{
						skin = blockMatT * skin * blockMat;
					}
					skin.transpose();
					skin.applyToPoint(ref points[i]);
				}
				this.m_vertices[i].point = points[i];
			}
			// Vertex positions changed, so every cached curve, polyline, plane and area is
			// dropped.
			clearCache();
		}

		// 三次元サンプルポイント取得関数.
		public virtual Ge3dPoint getSamplePoint()
		{
			// An empty mesh makes the list indexer throw, since there is no element 0.
			return (m_vertices[0]).point;
		}

		// パラメトリック処理.
		public override bool parametric(GbParametricParam param)
		{
			// Moves each vertex, then lets edges and faces update. It stops at the first failure
			// without clearing caches; only a full pass reaches clearCache.
			foreach (Ge3dMeshVertex v in m_vertices)
			{
				if (!param.parametricPoint(ref v.point))
				{
					return false;
				}
			}
			foreach (var e in m_edges)
			{
				if (!e.parametric(param))
				{
					return false;
				}
			}
			foreach (var f in m_faces)
			{
				if (!f.parametric(param))
				{
					return false;
				}
			}

			clearCache();
			return true;
		}

		// パラメトリック処理(比例拡大縮小).
		public override bool parametricProportional(GbParametricParam param)
		{
			// Moves the whole mesh rigidly by the displacement the parameters give the first
			// vertex. If vertex 0 at (1,0,0) maps to (3,1,0), every element is translated by
			// (2,1,0).
			var p1 = m_vertices[0].point;
			var p2 = p1;
			if (!param.parametricPoint(ref p2))
			{
				return false;
			}
			p2.sub(ref p1);
			translateBy(ref p2);
			clearCache();
			return true;
		}

		// パラメトリック処理(非パラ).
		public override bool parametricNoParametric(GbParametricParam param)
		{
			// Translates by the first grip's displacement only when the parameters report that the
			// grip points move. It returns true even when nothing moved.
			var points = getGripPoints();
			if (param.isMovementPoints(points))
			{
				var p1 = points[0];
				var p2 = p1;
				if (param.parametricPoint(ref p2))
				{
					p2.sub(ref p1);
					translateBy(ref p2);
				}
			}
			clearCache();
			return true;
		}
		public override void renderFace(GlRenderingContext rc, GbGraphicsWork buffer, GbMaterial material)
		{
			// Material state is skipped while picking. Only outer faces are drawn, each through
			// its skinned polyline.
			if (!rc.isPicking)
			{
				material.renderOn(rc);
			}
			Ge3dPolyline poly;
			foreach (Ge3dMeshFace f in m_faces)
			{
				if (!f.isFace())
				{
					continue;
				}

				poly = f.applySkinPolyline3D();
				if (poly != null)
				{
					poly.renderFace(rc, buffer, material);
				}
			}
		}
		public override void writeObject(ObjectWriter writer)
		{
			// GC runs first, so no edge-less vertex is written and the stored numbers stay
			// contiguous.
			GC();

			// Version 3 layout after the base data: vertex count and vertices, edge count and
			// edges, face count and faces, then smooth, lockTextureCoords and smoothAngle.
			// readObject consumes the fields in this same order.
			base.writeObject(writer);

			// 現在の version=3
			writer.write7BitEncodedInt(3);
			// 頂点
			writer.write7BitEncodedInt(m_vertices.Count);
			foreach (var vertice in m_vertices)
			{
				vertice.writeTo(writer.writer);
			}
			// へん
			writer.write7BitEncodedInt(m_edges.Count);
			foreach (var edge in m_edges)
			{
				writer.write(edge, false);
			}
			// 面
			writer.write7BitEncodedInt(m_faces.Count);
			foreach (var face in m_faces)
			{
				writer.write(face, false);
			}
			// s.m_smooth
			writer.write(m_smooth);
			// m_lockTextureCoords
			writer.write(m_lockTextureCoords);
			// s.m_smoothAngle
			writer.write(m_smoothAngle);
		}

		public override void readObject(ObjectReader reader)
		{
			// Elements are read back in written order. Their index is reset to -1, so add…List
			// reassigns 0, 1, 2… in that order, matching the numbers the other elements stored.
			base.readObject(reader);

			// version
			var version = reader.read7BitEncodedInt();
			// 頂点
			var vCount = reader.read7BitEncodedInt();
			for (var i = 0; i < vCount; ++i)
			{
				var vertex = new Ge3dMeshVertex();
				vertex.readFrom(reader.reader);
				vertex.index = -1;
				addVertexList(vertex);
			}
			// へん
			var eCount = reader.read7BitEncodedInt();
			for (var i = 0; i < eCount; ++i)
			{
				var edge = reader.read<Ge3dMeshEdge>();
				edge.index = -1;
				addEdgeList(edge);
			}
			// 面
			var fCount = reader.read7BitEncodedInt();
			for (var i = 0; i < fCount; ++i)
			{
				var face = reader.read<Ge3dMeshFace>();
				face.index = -1;
				addFaceList(face);
			}

			// Trailing fields depend on the version. Version 0 has none, 1 adds smooth, 2 adds
			// lockTextureCoords, and 3 adds smoothAngle; fields a stream lacks keep their current
			// values.
			if (version > 0)
			{
				m_smooth = reader.readBoolean();
			}
			if (version > 1)
			{
				m_lockTextureCoords = reader.readBoolean();
			}
			if (version > 2)
			{
				m_smoothAngle = reader.readDouble();
			}

			// 確認.
			linkTest();
		}
		public override void writeToSpeed(System.IO.BinaryWriter writer)
		{
			System.IO.BinaryWriter wr = null;

			// GC runs first here too, for the same reason as in writeObject.
			GC();

			// The mesh is written into a memory buffer and handed to StObject.WriteToBlock.
			// readFromSpeed reads it back as a 7-bit length followed by that many bytes. This
			// format has no version field and orders the trailing fields as smooth, smoothAngle,
			// lockTextureCoords, unlike writeObject.
			using (var ms = new System.IO.MemoryStream(96))
			using (var bw = new System.IO.BinaryWriter(ms, StSystem.Encoding))
			{
				wr = bw;

				StObject.Write7BitEncodedInt(wr, m_vertices.Count);
				foreach (var vertice in m_vertices)
				{
					vertice.writeToSpeed(wr);
				}
				StObject.Write7BitEncodedInt(wr, m_edges.Count);
				foreach (var edge in m_edges)
				{
					edge.writeToSpeed(wr);
				}
				StObject.Write7BitEncodedInt(wr, m_faces.Count);
				foreach (var face in m_faces)
				{
					face.writeToSpeed(wr);
				}
				wr.Write(m_smooth);
				wr.Write(m_smoothAngle);
				wr.Write(m_lockTextureCoords);
				StObject.WriteToBlock(wr, writer);
			}
		}

		public override void readFromSpeed(System.IO.BinaryReader reader, GbModel model)
		{
			System.IO.BinaryReader rd = null;

			var s = StObject.Read7BitEncodedInt(reader);

			// Only the block's own bytes are read into the memory stream, so reading the mesh
			// never moves past the block in the outer reader.
			using (var ms = new System.IO.MemoryStream(reader.ReadBytes(s)))
			using (var bw = new System.IO.BinaryReader(ms, StSystem.Encoding))
			{
				rd = bw;

				// If the block ends early, everything read so far is kept and the fields not
				// reached keep their previous values.
				try
				{
					// 頂点
					var vCount = StObject.Read7BitEncodedInt(rd);
					for (var i = 0; i < vCount; ++i)
					{
						var vertex = new Ge3dMeshVertex();
						vertex.readFromSpeed(rd, model);
						vertex.index = -1;
						addVertexList(vertex);
					}
					// へん
					var eCount = StObject.Read7BitEncodedInt(rd);
					for (var i = 0; i < eCount; ++i)
					{
						var edge = new Ge3dMeshEdge();
						edge.readFromSpeed(rd, model);
						edge.index = -1;
						addEdgeList(edge);
					}
					// 面
					var fCount = StObject.Read7BitEncodedInt(rd);
					for (var i = 0; i < fCount; ++i)
					{
						var face = new Ge3dMeshFace();
						face.readFromSpeed(rd, model);
						face.index = -1;
						addFaceList(face);
					}
					m_smooth = rd.ReadBoolean();
					m_smoothAngle = rd.ReadDouble();
					m_lockTextureCoords = rd.ReadBoolean();
				}
				catch (System.IO.EndOfStreamException)
				{ }

				// 確認.
				linkTest();
			}
		}
		/// <summary>
		/// Cuts a copy of the mesh by the plane and returns two meshes, one per side, or null when
		/// nothing was cut. The signed distance is a·x + b·y + c·z + d, from the plane normal and
		/// offset; with the plane z = 0, a point at z = 2 has distance 2. The copy splits its edges
		/// at the plane first. Then every side of a divided face polygon that lies on the plane
		/// (both ends within Tolerance2.Tol) is inserted with addEdge, which splits the faces.
		/// </summary>
		public List<Ge3dMesh> divisionBy(Ge3dPlane plane)
		{
			var dh = Tolerance2.Tol;

			var a = plane.NormalX;
			var b = plane.NormalY;
			var c = plane.NormalZ;
			var d = plane.Offset;
			var mesh = (Ge3dMesh)Clone();

			mesh.divisionEdges(plane);

			// Existing faces are flagged 1 and lose their UVs, so the orientation pass below only
			// touches faces whose flag is 0.
			foreach (var f in mesh.m_faces)
			{
				f.m_ppFlag = 1;
				f.uvs = null;
			}

			var bDiv = false;
			// Polylines are cloned before any edge is added, because addEdge changes the face list
			// being iterated. The divider works on this snapshot.
			var prepaired = new List<Ge3dPolyline>(mesh.m_faces.Count);
			foreach (Ge3dMeshFace f in mesh.m_faces)
			{
				var poly = f.getPolyline3D();
				var clone = (Ge3dPolyline)poly.Clone();
				prepaired.Add(clone);
			}
			foreach (var poly in prepaired)
			{
				var results = new Ge3dPolygonDivider(poly, plane)
					.doDivide1Result();
				if (results != null)
				{
					foreach (var p in results)
					{
						var pointCount = p.pointCount;
						int tNo;
						for (var i = 0; i < pointCount; ++i)
						{
							if (i < pointCount - 1)
							{
								tNo = i + 1;
							}
							else
							{
								tNo = 0;
							}

							var pn_start = p.points[i];
							var pn_end = p.points[tNo];
							var dist_start = pn_start.y * b + pn_start.x * a + pn_start.z * c + d;
							var dist_end = pn_end.y * b + pn_end.x * a + pn_end.z * c + d;

							if (Math.Abs(dist_start) < dh)
							{
								if (Math.Abs(dist_end) < dh)
								{
									mesh.addEdge(pn_start, pn_end);
									bDiv = true;
								}
							}
						}
					}
				}
			}
			// The second mesh is cloned after cutting, so both results start from the same split
			// topology.
			if (!bDiv) return null;

			var mat = new List<Ge3dMesh>(2);
			mat.Add(mesh);
			var newmesh = (Ge3dMesh)mesh.Clone();
			mat.Add(newmesh);

			for (var i1 = 0; i1 < 2; i1++)
			{
				mesh = mat[i1];

				// 面削除
				var ec = mesh.m_edges.Count;
				for (var i2 = ec - 1; i2 >= 0; i2--)
				{
					var e = mesh.m_edges[i2];
					var pn_Mid = e.getCurve().middlePoint;
					var dist = pn_Mid.y * b + pn_Mid.x * a + pn_Mid.z * c + d;
					// Mesh 0 keeps the positive side by removing edges whose midpoint lies more
					// than the tolerance below the plane. Mesh 1 removes edges more than the
					// tolerance above it. Edges on the plane stay in both.
					if (i1 == 0)
					{
						if (dist < -dh)
						{
							e.@remove();
						}
					}
					else if (i1 == 1)
					{
						if (dist > dh)
						{
							e.@remove();
						}
					}
				}
				foreach (var f in mesh.m_faces)
				{
					if (f.isFace())
					{
						// Faces still flagged 0 are compared with flagged neighbours across edges
						// that have fewer than three faces. If both run the shared edge in the
						// same direction, the face is reversed, because consistently oriented
						// neighbours traverse a shared edge in opposite directions.
						if (f.m_ppFlag == 0)
						{
							var needReverse = false;
							foreach (Ge3dMeshEdge e in f.getEdges())
							{
								if (e.faceNumbers.Count < 3)
								{
									foreach (Ge3dMeshFace ff in e.getFaces())
									{
										if ((f != ff) && (ff.m_ppFlag == 1))
										{
											//指定面と一致するかどうかのﾌﾗｸﾞ
											var pn_res = f.isForwardEdge(e) == ff.isForwardEdge(e);

											if (pn_res == true)
											{
												needReverse = true;
												break;
											}
										}
									}
								}
								if (needReverse)
								{
									break;
								}
							}
							if (needReverse)
							{
								f.reversed();
								f.m_ppFlag = 1;
							}
						}
					}
				}
				// healing merges collinear edge pairs left by the cut, and GC then drops vertices
				// that lost all their edges.
				mesh.healing();
				// 参照エラーの属性値を削除
				mesh.GC();
			}
			return mat;

		}
		/// <summary>
		/// Splits the segment s–e against every mesh edge, splits those edges at the crossings too,
		/// and returns the segment pieces. Bounding boxes are compared first, so only edges whose
		/// box meets a piece's box are intersected. Curve divisionBy is tried first. When it yields
		/// fewer than two usable pieces, GeFunction.DivisionCurve splits at the other curve's end
		/// points instead.
		/// </summary>
		public List<Ge3dCurve> divisionEdge(Ge3dPoint s, Ge3dPoint e)   // 分割した線分をもらう
		{
			var lstCrvs1 = new List<Ge3dCurve>();
			var lstEdge = this.m_edges;
			var iLoopMax = 1;

			var cnt = lstEdge.Count;
			var lstBx1 = new List<Ge3dBox>(1);
			lstBx1.Add(new Ge3dBox(ref s, ref e));

			var lstBx2 = new List<Ge3dBox>(cnt);
			for (var i = 0; i < cnt; i++)
			{
				var bx = new Ge3dBox();
				lstEdge[i].boundingBox(bx, null);
				lstBx2.Add(bx);
			}

			lstCrvs1.Add((Ge3dCurve)(new Ge3dLine(ref s, ref e)));
			// iLoopMax grows by the number of extra pieces, so pieces appended to lstCrvs1 are
			// also tested against the edges. A piece that splits into three raises iLoopMax by
			// two.
			for (var i = 0; i < iLoopMax; i++)
			{
				var cr1 = lstCrvs1[i];
				var bx1 = lstBx1[i];

				// pn_Crvs1を分割
				for (var j = 0; j < cnt; j++)
				{
					var bx2 = lstBx2[j];
					if (!bx1.intersectsOrTouches(bx2)) continue;
					var me = lstEdge[j];
					var cr2 = me.getCurve();

					var cr1wk = (Ge3dCurve)null;
					var divCrvs1 = cr1.divisionBy(cr2);
					divCrvs1 = normalizeCurves(divCrvs1);
					Ge3dCurve cr2wk;
					Ge3dBox bxwk;
					if (divCrvs1 != null)
					{
						cr1wk = (Ge3dCurve)divCrvs1[0];
						// The first piece replaces the current entry and its box is recomputed, so
						// the remaining edges are tested against the shortened piece only.
						lstCrvs1[i] = cr1wk;
						for (var k = 1; k < divCrvs1.Count; k++)
						{
							cr2wk = (Ge3dCurve)divCrvs1[k];
							lstCrvs1.Add(cr2wk);
							bxwk = new Ge3dBox();
							cr2wk.boundingBox(bxwk, null);
							lstBx1.Add(bxwk);
						}
						iLoopMax = iLoopMax + divCrvs1.Count - 1;

						bx1.initialize();
						cr1wk.boundingBox(bx1, null);
					}
					else
					{
						var pnt1 = cr2.startPoint;
						var pnt2 = cr2.endPoint;
						var ptCrvs = GeFunction.DivisionCurve(cr1, ref pnt1, ref pnt2);

						if (ptCrvs != null)
						{
							cr1wk = ptCrvs[0];
							lstCrvs1[i] = cr1wk;
							for (var k = 1; k < ptCrvs.Count; k++)
							{
								cr2wk = ptCrvs[k];
								lstCrvs1.Add(cr2wk);
								bxwk = new Ge3dBox();
								cr2wk.boundingBox(bxwk, null);
								lstBx1.Add(bxwk);
							}
							iLoopMax = iLoopMax + ptCrvs.Count - 1;

							bx1.initialize();
							cr1wk.boundingBox(bx1, null);
						}
					}

					// me->pn_Crvsを分割
					var divCrvs2 = cr2.divisionBy(cr1);
					divCrvs2 = normalizeCurves(divCrvs2);

					if (divCrvs2 != null)
					{
						// Each piece after the first starts at a crossing point. A vertex created
						// there (reusing one within tolerance) splits the mesh edge. The new
						// part's box is appended and cnt is raised, so the loop over j also
						// reaches it.
						for (var k = 1; k < divCrvs2.Count; k++)
						{
							var vw = ((Ge3dCurve)divCrvs2[k]).startPoint;
							var vvwk = createVertex(vw);
							var medw = me.divisionBy(vvwk);
							if (medw != null)
							{
								bxwk = new Ge3dBox();
								medw.boundingBox(bxwk, null);
								lstBx2.Add(bxwk);
								cnt++;
							}
						}

						bx2.initialize();
						me.boundingBox(bx2, null);
					}
					else
					{
						var pnt1 = cr1.endPoint;
						var pnt2 = cr1.startPoint;
						var ptCrvs = GeFunction.DivisionCurve(cr2, ref pnt2, ref pnt1);

						if (ptCrvs != null)
						{
							for (var k = 1; k < ptCrvs.Count; k++)
							{
								var vw = ptCrvs[k].startPoint;
								var vvwk = createVertex(vw);
								var medw = me.divisionBy(vvwk);
								if (medw != null)
								{
									bxwk = new Ge3dBox();
									medw.boundingBox(bxwk, null);
									lstBx2.Add(bxwk);
									cnt++;
								}
							}
							bx2.initialize();
							me.boundingBox(bx2, null);
						}
					}


					// Later edges in this j loop divide the shortened first piece instead of the
					// full segment.
					if (cr1wk != null) cr1 = cr1wk;
				}
			}

			return lstCrvs1;
		}
		/// <summary>
		/// Turns a division result into plain pieces. Lines and circles are kept, two-point
		/// polylines longer than Tolerance2.Tol become lines, and everything else is dropped. Fewer
		/// than two survivors returns null, which callers treat as no split; a line plus a
		/// zero-length two-point polyline leaves one piece and gives null.
		/// </summary>
		private static List<GeCurve> normalizeCurves(List<GeCurve> curves)
		{
			if (curves == null)
			{
				return null;
			}

			var results = new List<GeCurve>(curves.Count);
			foreach (var result in curves)
			{
				if (result.isLine() || result.isCircle())
				{
					// OK.
					results.Add(result);
					continue;
				}
				if (!result.isPolyline())
				{
					continue;
				}
				var poly = (Ge3dPolyline)result;
				if (poly.pointCount != 2)
				{
					continue;
				}

				// 発生することがある長さゼロエッジを防止する.
				if (poly.length() <= Tolerance2.Tol)
				{
					continue;
				}

				var end = poly.endPoint;
				var start = poly.startPoint;
				results.Add(new Ge3dLine(ref start, ref end));
			}
			if (results.Count < 2)
			{
				return null;
			}
			return results;
		}

		public bool divisionEdges(Ge3dPlane plane)
		{
			var bRc = false;
			// The count is read before the loop, so edges added by splitting are not visited
			// again. The method returns true if any edge reported a split.
			var cnt = m_edges.Count;

			for (var i = 0; i < cnt; i++)
			{
				if (m_edges[i].divisionBy(plane) != null) bRc = true;
			}

			return bRc;
		}
		public bool divisionFaces(Ge3dPlane plane)
		{
			// In-place form of divisionBy: splits this mesh's edges and faces by the plane and
			// fixes the orientation of faces still flagged 0, but removes neither side. Returns
			// false when no edge was inserted on the plane; any edges already split by
			// divisionEdges stay split.
			var dh = Tolerance2.Tol;

			var a = plane.NormalX;
			var b = plane.NormalY;
			var c = plane.NormalZ;
			var d = plane.Offset;

			divisionEdges(plane);

			foreach (var f in m_faces)
			{
				f.m_ppFlag = 1;
				f.uvs = null;
			}

			var bDiv = false;
			var prepaired = new List<Ge3dPolyline>(m_faces.Count);
			foreach (Ge3dMeshFace f in m_faces)
			{
				var poly = f.getPolyline3D();
				var clone = (Ge3dPolyline)poly.Clone();
				prepaired.Add(clone);
			}
			foreach (var poly in prepaired)
			{
				var results = new Ge3dPolygonDivider(poly, plane)
					.doDivide1Result();
				if (results != null)
				{
					foreach (var p in results)
					{
						var pointCount = p.pointCount;
						int tNo;
						for (var i = 0; i < pointCount; ++i)
						{
							if (i < pointCount - 1)
							{
								tNo = i + 1;
							}
							else
							{
								tNo = 0;
							}

							var pn_start = p.points[i];
							var pn_end = p.points[tNo];
							var dist_start = pn_start.y * b + pn_start.x * a + pn_start.z * c + d;
							var dist_end = pn_end.y * b + pn_end.x * a + pn_end.z * c + d;

							if (Math.Abs(dist_start) < dh)
							{
								if (Math.Abs(dist_end) < dh)
								{
									addEdge(pn_start, pn_end);
									bDiv = true;
								}
							}
						}
					}
				}
			}

			if (bDiv == false) return false;	// 分割してないよーのフラグ

			foreach (var f in m_faces)
			{
				if (f.isFace())
				{
					if (f.m_ppFlag == 0)
					{
						var needReverse = false;
						foreach (var e in f.getEdges())
						{
							if (e.faceNumbers.Count < 3)
							{
								foreach (var ff in e.getFaces())
								{
									if ((f != ff) && (ff.m_ppFlag == 1))
									{
										//指定面と一致するかどうかのﾌﾗｸﾞ
										var pn_res = f.isForwardEdge(e) == ff.isForwardEdge(e);

										if (pn_res == true)
										{
											needReverse = true;
											break;
										}
									}
								}
							}
							if (needReverse)
							{
								break;
							}
						}
						if (needReverse)
						{
							f.reversed();
							f.m_ppFlag = 1;
						}
					}
				}
			}

			healing();
			// 参照エラーの属性値を削除
			GC();
			return bDiv;
		}
		// 直線を交線で分ける.
		public void addEdge(Ge3dPoint s, Ge3dPoint e)
		{
			// createVertex reuses vertices within tolerance, and createEdge reuses an edge already
			// joining them, so repeating a call adds no second edge. New faces come only from
			// closed polygons that createFaces finds around the edge. Duplicates of existing faces
			// are found first, then orientation is matched, then the old duplicates are replaced.
			var v1 = createVertex(s);	// 頂点の作成

			var v2 = createVertex(e);	// 頂点の作成

			var edge = createEdge(v1, v2);	// 線分を作成
											// 線分に対応する表面を取得して面を作る
			var faces = createFaces(edge);

			if (faces != null)
			{
				var dupFaces = getDuplicateFaces(faces);
				adjustFaceClockwise(faces, dupFaces);
				addFaces(faces, dupFaces);
			}
		}
		//面追加用	これに合った面をﾊﾞﾝﾊﾞﾝ足していく「一面、一面順番に入れていく」
		public void addFace(Ge3dMeshFace face)
		{
			// Registers the face and links its edges. It then gathers coplanar outer faces,
			// meaning those with a parallel normal whose plane location lies on the new face's
			// plane, and compares areas in 2D coordinates of that plane.
			addFaceList(face);
			foreach (var e in face.getEdges())
			{
				e.addFaceList(face);
			}
			var lstFcSameFlat = new List<Ge3dMeshFace>(m_faces.Count);
			var flatDef = face.getPlane();
			foreach (var f in m_faces)
			{
				if (f.isFace())
				{
					var wkVct = f.getVector();
					var zVct = flatDef.zVector;
					if (zVct.isParallel(ref wkVct))
					{
						var pnt = f.getPlane().location;
						if (flatDef.contains(ref pnt))
						{
							lstFcSameFlat.Add(f);
						}
					}
				}
			}

			var cunt = lstFcSameFlat.Count;
			// Sorted with MeshFaceAreaComparer. The container search takes the first match from
			// the front, and the enclosed-face search scans from the back.
			if (cunt > 1)
				lstFcSameFlat.Sort(new MeshFaceAreaComparer());

			var area = face.getArea();
			double wk1;
			if (area < 0)
			{
				wk1 = -area;
			}
			else
			{
				wk1 = area;
			}
			var mat = flatDef.localToWorldMatrix().transposedCopy();
			var startFc = face.getPolyline2D(mat);
			var poly = new List<Ge2dPolyline>(cunt);
			var lstAr1 = new List<double>(cunt);
			var lstAr2 = new List<double>(cunt);
			for (var i = 0; i < cunt; i++)
			{
				var f = lstFcSameFlat[i].getPolyline2D(mat);
				double area1 = f.Area();
				double wk2;
				if (area1 < 0)
				{
					wk2 = -area1;
				}
				else
				{
					wk2 = area1;
				}
				poly.Add(f);
				lstAr1.Add(area1);
				lstAr2.Add(wk2);
			}
			for (var i = 0; i < cunt; i++)
			{
				// A larger coplanar face that contains the new one gets a copy of it as a hole
				// loop. A loop needs the opposite winding: with the new face at area 100 and the
				// container at 400, both positive, the new face is reversed first. The copy is
				// skipped if the container already has an equal loop, and at most one container is
				// used.
				if (!(wk1 < lstAr2[i])) continue;
				var f = poly[i];

				//入ってるかどうかﾁｪｯｸ
				if (!GeFunction.IsInsideOrInscribedPoly(f, startFc)) continue;

				if (((area > 0.0) && (lstAr1[i] > 0.0)) || ((area < 0.0) && (lstAr1[i] < 0.0)))
				{
					face.reversed();
					area = -area;
				}

				var chk = lstFcSameFlat[i];
				var pn_Ptr2 = new Ge3dMeshFace(face);
				if (chk.findDuplicateLoop(pn_Ptr2) != null) continue;
				addFaceList(pn_Ptr2);

				foreach (var e in pn_Ptr2.getEdges())
				{
					e.addFaceList(pn_Ptr2);
				}
				chk.addLoop(pn_Ptr2);
				chk.mergeConnectedLoop(pn_Ptr2);

				break;
			}
			for (var i = cunt - 1; i != -1; --i)
			{
				// Smaller coplanar faces inside the new face become its loops, reversed first when
				// their signed area has the same sign. The face polyline is cleared and projected
				// again after each one, so later tests see the face with its new holes.
				if (!(wk1 > lstAr2[i])) continue;

				if (!GeFunction.IsInsideOrInscribedPoly(startFc, poly[i])) continue;

				var face1 = lstFcSameFlat[i];
				if (((area > 0.0) && (lstAr1[i] > 0.0)) || ((area < 0.0) && (lstAr1[i] < 0.0)))
				{
					face1.reversed();
					poly[i] = face1.getPolyline2D(mat);
					lstAr1[i] = -lstAr1[i];
				}
				var pn_prePtr = new Ge3dMeshFace(face1);
				if (face.findDuplicateLoop(pn_prePtr) != null) continue;
				addFaceList(pn_prePtr);
				foreach (var e in pn_prePtr.getEdges())
				{
					e.addFaceList(pn_prePtr);
				}
				face.addLoop(pn_prePtr);
				face.mergeConnectedLoop(pn_prePtr);
				face.poly = null;
				startFc = face.getPolyline2D(mat);
			}
		}
		public void addFaces(List<Ge3dMeshFace> faces, HashSet<Ge3dMeshFace> dupFaces)
		{
			if (faces == null)
			{
				return;
			}

			// Old duplicate faces are removed before the new ones are added. Their hole loops are
			// detached and collected, then removed only after all new faces have been added.
			var faceList = new List<Ge3dMeshFace>();
			foreach (var f in dupFaces)
			{
				if (f.hasLoop())
				{
					var loops = f.getLoops();
					foreach (var h in loops)
					{
						h.removeLoop();
					}
					faceList.AddRange(loops);
				}
				f.@remove();
			}

			foreach (var face in faces)
			{
				addFace(face);
			}

			foreach (var fh in faceList)
			{
				fh.@remove();
			}
		}
		public Ge3dMeshEdge findEdge(Ge3dMeshVertex start, Ge3dMeshVertex end)
		{
			// Searches only the edges recorded on start, matching in either direction. Returns
			// null when no edge joins the two vertices.
			foreach (var e in start.getEdges())
			{
				if (((e.startVertexNo == start.index) && (e.endVertexNo == end.index)) ||
					((e.startVertexNo == end.index) && (e.endVertexNo == start.index)))
				{
					return e;
				}
			}

			return null;
		}
		public Ge3dMeshVertex createVertex(Ge3dPoint p)
		{
			// Linear search: the first vertex within Tolerance2.Tol of p is returned, otherwise a
			// new one is registered. Points closer than the tolerance therefore collapse into one
			// vertex.
			foreach (var v1 in m_vertices)
			{
				if (v1.point.distance(ref p) < Tolerance2.Tol)
				{
					return v1;
				}
			}

			var v2 = new Ge3dMeshVertex(p);
			addVertexList(v2);
			return v2;
		}
		public Ge3dMeshEdge createEdge(Ge3dMeshVertex start, Ge3dMeshVertex end)
		{
			// A new edge is a straight line between the vertex points. Existing faces whose
			// boundary overlaps it, as found by findFaces, are linked to it both ways. The end
			// vertices are linked to the edge whether it is new or found.
			var edge = findEdge(start, end);
			if (edge == null)
			{
				edge = new Ge3dMeshEdge(start, end, (Ge3dCurve)new Ge3dLine(ref start.point, ref end.point));
				addEdgeList(edge);

				foreach (var face in findFaces(edge))
				{
					edge.addFaceList(face);
					face.addEdgeList(edge);
				}
			}

			start.addEdgeList(edge);
			end.addEdgeList(edge);
			return edge;
		}
		public List<Ge3dMeshFace> createFaces(Ge3dMeshEdge edge)
		{
			// For each plane through the edge, the vertices reachable within that plane form a
			// search tree. MeshMakePolygon.Min turns the tree's leaves into candidate polygons in
			// plane coordinates, and only polygons having this edge as a side are kept. Each kept
			// polygon becomes an unregistered face with vertex numbers, the edge numbers of
			// consecutive vertices, and its plane. Returns null if the edge lies in no plane.
			var planes = getPlanes(edge);
			if (planes == null)
			{
				return null;
			}
			var planeCount = planes.Count;
			var lists = new List<List<Ge3dMeshVertex>>(planeCount);
			var temps = new List<Ge3dPlane>(planeCount);
			foreach (var plane in planes)
			{
				var node = breadthFirstSearch(edge, plane);
				// A root with no child means no other vertex on this plane was reachable.
				if (node == null || node.child == null)
				{
					continue;
				}

				var localToWorld = plane.localToWorldMatrix().transposedCopy();
				var leafs = node.getLeafs();
				var count = leafs.Count;
				var v = new List<Ge3dMeshVertex>(count);
				var e = new List<Ge3dMeshEdge>(count);
				for (var i = 0; i < count; ++i)
				{
					leafs[i].addVertexTable(v);
					leafs[i].addEdgeTable(e, this);
				}

				var polys = MeshMakePolygon.Min(v, e, edge, localToWorld);
				if (polys == null)
				{
					continue;
				}
				foreach (var poly in polys)
				{
					var length = poly.Count;
					int next;
					for (var i = 0; i < length; ++i)
					{
						if (i < length - 1)
						{
							next = i + 1;
						}
						else
						{
							next = 0;
						}

						if (edge != findEdge(poly[i], poly[next]))
						{
							continue;
						}

						lists.Add(poly);
						temps.Add(plane);
						// Stops after the first matching side, so each polygon is added at most
						// once.
						break;
					}
				}
			}

			int count2;
			count2 = lists.Count;
			var faces = new List<Ge3dMeshFace>(count2);
			for (var i = 0; i < count2; ++i)
			{
				var vertexes = lists[i];
				var vertexCount = vertexes.Count;
				var vertexNos = new List<int>(vertexCount);
				for (var j = 0; j < vertexCount; ++j)
				{
					vertexNos.Add(vertexes[j].index);
				}
				var edgeNos = new List<int>(vertexCount);
				for (var j = 0; j < vertexCount; ++j)
				{
					int next;
					if (j < vertexCount - 1)
					{
						next = j + 1;
					}
					else
					{
						next = 0;
					}

					edgeNos.Add(findEdge(vertexes[j], vertexes[next]).index);
				}
				var plane = temps[i];
				var face = new Ge3dMeshFace(vertexNos, edgeNos, plane);
				faces.Add(face);
			}

			return faces;
		}

		// 面から面を検索
		public Ge3dMeshFace findDuplicateLoop(Ge3dMeshFace f)
		{
			// Only loop entries are compared, not outer faces, and only by their outer-loop
			// topology.
			foreach (Ge3dMeshFace ff in m_faces)
			{
				if (!ff.isFace())
				{
					if(f.equalTopologyOuterLoopOnly(ff))
					return ff;
				}
			}
			return null;
		}

		// 面から面を検索
		public Ge3dMeshFace findDuplicateFace(Ge3dMeshFace f)
		{
			// An outer face counts as a duplicate when it has the same outer-loop topology as f.
			// It also counts when it is coplanar with f, shares an edge with it, and lies on the
			// same side of that edge.
			var plane = f.getPlane();
			var world = plane.localToWorldMatrix().transposedCopy();
			var poly = f.getPolyline2D(world);

			foreach (Ge3dMeshFace ff in m_faces)
			{
				if (ff.isLoop())
				{
					continue;
				}
				if (f.equalTopologyOuterLoopOnly(ff))
				{
					return ff;
				}
				var zVector = ff.getVector();
				var zVector2 = plane.zVector;
				if (!zVector2.isParallel(ref zVector))
				{
					continue;
				}
				var location = ff.getPlane().location;
				if (!plane.contains(ref location))
				{
					continue;
				}
				Ge3dMeshEdge sharedEdge = null;
				Ge3dPolyline poly3d = null;
				int ep1 = -1;
				int ep2 = -1;
				foreach (var e1 in f.getEdges())
				{
					foreach (var e2 in ff.getEdges())
					{
						if (e1 != e2)
						{
							continue;
						}
						poly3d = (Ge3dPolyline)ff.getPolyline3D().Clone();
						ep1 = poly3d.indexOf(e1.startVertex.point);
						ep2 = poly3d.indexOf(e1.endVertex.point);
						if (ep1 >= 0 && ep2 >= 0)
						{
							sharedEdge = e1;
							break;
						}
					}
					if (sharedEdge != null)
					{
						break;
					}
				}
				if (sharedEdge == null)
				{
					continue;
				}
				poly3d.transformBy(world);
				var poly2d = new Ge2dPolyline(poly3d);
				var v3 = poly2d.points[ep1];
				var v = poly2d.points[ep2];
				// A test point is placed 2·Tol from the shared edge's midpoint, perpendicular to
				// the edge (its angle plus π/2), in 2D plane coordinates. If the point is inside
				// both polygons or outside both, the faces lie on the same side and overlap.
				var middlePoint = sharedEdge.getCurve().middlePoint;
				middlePoint.transformBy(world);
				var ge2dPoint = new Ge2dPoint(ref middlePoint);
				ge2dPoint.polar(v3.angleFromXAxis(ref v) + 1.5707963267948966,
					Tolerance2.Tol * 2.0);
				if (Ge2dInside.Test(ge2dPoint, poly) == Ge2dInside.Test(ge2dPoint, poly2d))
				{
					return ff;
				}
			}
			return null;
		}

		// メッシュの修復.
		public bool healing()
		{
			// The first pass looks for a vertex with exactly two parallel edges that border the
			// same faces. Edge 0 absorbs edge 1, the vertex leaves those faces, and the faces' UV
			// maps are combined so coordinates survive; for A–v–B on one line, A–v and v–B become
			// A–B. The second pass removes face numbers from edges whose faces no longer list
			// them. Returns true if anything changed.
			var b = false;

			foreach (var v in m_vertices)
			{
				if (v.edgeNumbers.Count == 2)
				{
					var edges = v.getEdges();
					var dirVector = edges[1].getVector();
					var dirVector2 = edges[0].getVector();
					if (dirVector2.isParallel(ref dirVector) &&
						edges[0].equalConnectFace(edges[1]))
					{
						// The first face's map is kept and the other faces only add keys it lacks,
						// so for a shared point the first face's UV wins.
						Dictionary<Ge3dPoint, Ge2dPoint> dictionary = null;
						foreach (var f in edges[0].getFaces())
						{
							var dictionary2 = f.getUvMap();
							if (dictionary == null)
							{
								dictionary = dictionary2;
							}
							else if (dictionary2 != null)
							{
								foreach (var pair in dictionary2)
								{
									var key = pair.Key;
									if (!dictionary.ContainsKey(key))
									{
										var value = pair.Value;
										Ge3dPoint key2 = pair.Key;

										dictionary.Add(key2, value);
									}
								}
							}
						}
						edges[0].merge(v, edges[1]);
						foreach (var f in edges[0].getFaces())
						{
							// Edge 1 and the vertex are removed from each face, and its polyline
							// cache is cleared so it is rebuilt without the middle point.
							f.removeEdgeList(edges[1]);
							f.removeVertexList(v);
							f.poly = null;
							f.normalizeStartVertex();
							f.applyUvMap(dictionary);
						}
						v.removeEdgeList(edges[0]);
						edges[1].removeList();
						b = true;
					}
				}
			}

			foreach (var e in m_edges)
			{
				foreach (var f in e.getFaces())
				{
					if (!f.edgeNumbers.Contains(e.index))
					{
						e.removeFaceList(f);
						b = true;
					}
				}
			}

			foreach (Ge3dMeshFace f in m_faces)
			{
				f.checkStartVertex();
			}

			return b;
		}

		// 面の重複を確認する.
		public HashSet<Ge3dMeshFace> getDuplicateFaces(List<Ge3dMeshFace> faces)
		{
			// face.mesh is set first so the new, unregistered faces can resolve their vertex and
			// edge numbers during the search. A new face replacing one with known orientation
			// (flag 1) inherits flag 1.
			var dupFaces = new HashSet<Ge3dMeshFace>();
			if (faces != null)
			{
				foreach (var face in faces)
				{
					face.mesh = this;
					var dupFace = findDuplicateFace(face);
					if (dupFace != null)
					{
						dupFaces.Add(dupFace);
						if (dupFace.m_ppFlag == 1)
						{
							face.m_ppFlag = 1;
						}
					}
				}
			}
			return dupFaces;
		}
		// 面をそろえる.
		public void adjustFaceClockwise(List<Ge3dMeshFace> faces, HashSet<Ge3dMeshFace> dupFaces)
		{
			// A new face that replaces a duplicate takes the duplicate's direction along their
			// common edge. Each other new face is compared with an existing face sharing an edge
			// that so far has fewer than two faces. It is reversed when both run that edge the
			// same way, giving opposite directions on the shared edge.
			if (faces == null)
			{
				return;
			}

			var count = faces.Count;
			bool[] done = new bool[count];
			if (dupFaces.Count > 0)
			{
				for (int i = 0; i < count; ++i)
				{
					var face = faces[i];
					foreach (var ff in dupFaces)
					{
						var edge = face.findDuplicateEdge(ff);
						if (edge == null)
						{
							continue;
						}
						if (face.isForwardEdge(edge) != ff.isForwardEdge(edge))
						{
							// 方向が同じにする.
							face.reversed();
						}
						done[i] = true;
						break;
					}
				}
			}
			for (int i2 = 0; i2 < count; ++i2)
			{
				if (done[i2])
				{
					continue;
				}

				var face2 = faces[i2];
				foreach (var face1 in m_faces)
				{
					if (dupFaces.Contains(face1))
					{
						continue;
					}

					var edge = face2.findDuplicateEdge(face1);
					if (edge ==null)
					{
						continue;
					}

					if (edge.faceNumbers.Count >= 2)
					{
						continue;
					}

					// すでに存在する面と方向を合わせる.
					if (face2.isForwardEdge(edge) == face1.isForwardEdge(edge))
					{
						face2.reversed();
					}
					break;
				}
			}
		}

		public void adjustAroundFaceClockwise(Ge3dMeshFace baseFace)
		{
			// Propagates orientation outward from the base face. All flags reset to 0 and the base
			// gets 1. Flagged faces then keep flipping unflagged neighbours until a full pass
			// flips nothing.
			foreach (var f in m_faces)
			{
				f.m_ppFlag = 0;
			}
			baseFace.m_ppFlag = 1;

			_adjustAroundFaceClockwise(baseFace);
			bool real;
			do
			{
				real = false;
				foreach (var f in m_faces)
				{
					if (f != baseFace)
					{
						if (f.isFace())
						{
							if (f.m_ppFlag == 1)
							{
								real |= _adjustAroundFaceClockwise(f);
							}
						}
					}
				}
			} while (real);
		}
		// 線分を含む面をリストで取得する
		protected List<Ge3dMeshFace> findFaces(Ge3dMeshEdge edge)
		{
			// Faces whose plane contains the edge's midpoint are projected into their own plane
			// coordinates. A face is listed when one of its sides and the projected edge give
			// testOverlap result 5.
			var middlePoint = edge.getCurve().middlePoint;
			var list = new List<Ge3dMeshFace>();
			foreach (Ge3dMeshFace current in m_faces)
			{
				var asLoop_plane = current.getPlane();
				if (asLoop_plane == null || !asLoop_plane.contains(ref middlePoint))
				{
					continue;
				}
				var mat = asLoop_plane.localToWorldMatrix().transposedCopy();
				var polyline = current.getPolyline2D(mat);
				var startPoint = edge.startVertex.point;
				var endPoint = edge.endVertex.point;
				startPoint.transformBy(mat);
				endPoint.transformBy(mat);
				var v = new Ge2dPoint(ref startPoint);
				var v2 = new Ge2dPoint(ref endPoint);
				var pointCount = polyline.pointCount;
				for (var i = 0; i < pointCount; ++i)
				{
					int next;
					if (i < pointCount - 1)
					{
						next = i + 1;
					}
					else
					{
						next = 0;
					}

					var ge2dLine = new Ge2dLine(ref v, ref v2);
					var curve = new Ge2dLine(ref polyline.points[i], ref polyline.points[next]);
					if (ge2dLine.testOverlap(curve) == 5)
					{
						list.Add(current);
						break;
					}
				}
			}
			return list;
		}
		protected MeshVertexNode depthFirstSearch(Ge3dMeshEdge edge, Ge3dPlane plane)
		{
			// Builds a vertex tree from the edge's start vertex using a stack, with visited tables
			// for vertices and edges. Vertices off the plane are marked visited but never pushed.
			var isVisited = new Dictionary<Ge3dMeshVertex, bool>();
			foreach (var v in m_vertices)
			{
				isVisited[v] = false;
			}
			var isVisitedEdge = new Dictionary<Ge3dMeshEdge, bool>();
			foreach (var e in m_edges)
			{
				isVisitedEdge[e] = false;
			}
			var startVertex = edge.startVertex;
			isVisited[startVertex] = true;
			var meshVertexNode = new MeshVertexNode(edge.startVertex);
			var stack = new Stack<MeshVertexNode>();
			stack.Push(meshVertexNode);
			var node = meshVertexNode;
			while (stack.Count != 0)
			{
				var meshVertexNode2 = stack.Pop();
				var item = meshVertexNode2.item;
				if (node != meshVertexNode2)
				{
					node.@add(meshVertexNode2);
					var rejoined = false;
					if (stack.Count < 1 && meshVertexNode2.getCount() > 1)
					{
						foreach (Ge3dMeshEdge ed in item.getEdges())
						{
							var opPoint = ed.getOpposite(item);
							if (opPoint == node.item || !meshVertexNode2.isExist(opPoint))
							{
								continue;
							}
							isVisitedEdge[ed] = true;
							var node2 = new MeshVertexNode(opPoint);
							meshVertexNode2.@add(node2);
							node = meshVertexNode;
							rejoined = true;
							break;
						}
					}
					if (!rejoined)
					{
						node = meshVertexNode2;
					}
				}
				foreach (var current in item.getEdges())
				{
					if (!isVisitedEdge[current])
					{
						var opPoint = current.getOpposite(item);
						if (!isVisited[opPoint])
						{
							if (plane.contains(ref opPoint.point))
							{
								var node3 = new MeshVertexNode(opPoint);
								stack.Push(node3);
							}
							isVisited[opPoint] = true;
						}
						isVisitedEdge[current] = true;
					}
				}
			}
			return meshVertexNode;
		}
		protected MeshVertexNode breadthFirstSearch(Ge3dMeshEdge edge, Ge3dPlane plane)
		{
			// Builds a tree rooted at the edge's start vertex, level by level, following each edge
			// once. An edge to an on-plane vertex already in the tree adds a leaf that is not
			// enqueued, so each cycle closes with a repeated vertex as a leaf. createFaces reads
			// these leaves for its vertex and edge tables. Vertices off the plane are never added.
			var isVisited = new Dictionary<Ge3dMeshVertex, bool>();
			foreach (var v in m_vertices)
			{
				isVisited[v] = false;
			}
			var isVisitedEdge = new Dictionary<Ge3dMeshEdge, bool>();
			foreach (var edge1 in m_edges)
			{
				isVisitedEdge[edge1] = false;
			}
			isVisited[edge.startVertex] = true;
			var queue = new Queue<MeshVertexNode>();
			var meshVertexNode = new MeshVertexNode(edge.startVertex);
			queue.Enqueue(meshVertexNode);
			while (queue.Count != 0)
			{
				var meshVertexNode2 = queue.Dequeue();
				var item = meshVertexNode2.item;
				foreach (var current in item.getEdges())
				{
					if (!isVisitedEdge[current])
					{
						var opPoint = current.getOpposite(item);
						if (plane.contains(ref opPoint.point))
						{
							if (isVisited[opPoint])
							{
								var node = new MeshVertexNode(opPoint);
								meshVertexNode2.@add(node);
							}
							else
							{
								var node2 = new MeshVertexNode(opPoint);
								meshVertexNode2.@add(node2);
								queue.Enqueue(node2);
								isVisited[opPoint] = true;
							}
						}
						isVisitedEdge[current] = true;
					}
				}
			}
			return meshVertexNode;
		}
		protected List<Ge3dPlane> getPlanes(Ge3dMeshEdge edge)
		{
			var startVertex = edge.startVertex;
			var endVertex = edge.endVertex;
			// Returns each distinct plane containing the edge and some other connected vertex, or
			// null. Both end vertices need another edge, so the smaller degree must be at least 2.
			// For the edge (0,0,0)–(1,0,0), neighbour (0,1,0) gives the XY plane, (0,0,1) gives
			// the XZ plane, and a later (1,1,0) is skipped as already on XY.
			var count = startVertex.edgeNumbers.Count;
			var count2 = endVertex.edgeNumbers.Count;

			int num;
			if (count >= count2)
			{
				num = count2;
			}
			else
			{
				num = count;
			}
			if (num - 1 < 1)
			{
				return null;
			}
			var isVisited = new Dictionary<Ge3dMeshVertex, bool>();
			foreach (var v in m_vertices)
			{
				isVisited[v] = false;
			}
			var isVisitedEdge = new Dictionary<Ge3dMeshEdge, bool>();
			foreach (var edge1 in m_edges)
			{
				isVisitedEdge[edge1] = false;
			}
			isVisited[startVertex] = true;
			isVisited[endVertex] = true;
			// The edge itself is marked visited so the walk never uses it, and both ends are
			// pushed so each side gets explored.
			isVisitedEdge[edge] = true;
			var stack = new Stack<Ge3dMeshVertex>();
			stack.Push(startVertex);
			stack.Push(endVertex);
			var list = new List<Ge3dPlane>();
			var vector = endVertex.point - startVertex.point;
			var vector2 = new Ge3dPoint();
			while (stack.Count != 0)
			{
				var meshVertex = stack.Pop();
				foreach (var current in meshVertex.getEdges())
				{
					if (!isVisitedEdge[current])
					{
						var opPoint = current.getOpposite(meshVertex);
						if (!isVisited[opPoint])
						{
							vector2.copyFrom(opPoint.point - startVertex.point);
							// A vertex whose direction from start is parallel to the edge stays on
							// its line and defines no plane, so the walk continues through it.
							if (vector.isParallel(ref vector2))
							{
								stack.Push(opPoint);
							}
							else
							{
								var onPlane = false;
								if (list.Count > 0)
								{
									foreach (var current2 in list)
									{
										if (current2.contains(ref opPoint.point))
										{
											onPlane = true;
											break;
										}
									}
								}
								if (!onPlane)
								{
									var mat = Ge3dMatrix.FromPoints(ref startVertex.point, ref endVertex.point, ref opPoint.point);
									if (mat != null)
									{
										var ge3dPlane = new Ge3dPlane(mat);
										list.Add(ge3dPlane);
									}
								}
							}
							isVisited[opPoint] = true;
						}
						isVisitedEdge[current] = true;
					}
				}
			}
			if (list.Count < 1)
			{
				return null;
			}
			return list;
		}
		protected bool _adjustAroundFaceClockwise(Ge3dMeshFace face)
		{
			// For edges with fewer than three faces, an unflagged neighbour that runs the shared
			// edge in the same direction as face is reversed and flagged. Returns true if a
			// neighbour was flipped, which keeps the loop in adjustAroundFaceClockwise going.
			var bRc = false;

			foreach (var e in face.getEdges())
			{
				if (e.faceNumbers.Count < 3)
				{
					foreach (var ff in e.getFaces())
					{
						if ((face != ff) && (ff.m_ppFlag == 0))
						{
							//指定面と一致するかどうかのﾌﾗｸﾞ
							var pn_res = face.isForwardEdge(e) == ff.isForwardEdge(e);

							if (pn_res == true)
							{
								ff.reversed();
								ff.m_ppFlag = 1;
								bRc = true;
								break;
							}
						}
						if (bRc == true)
						{
							break;
						}
					}
				}
			}

			return bRc;
		}

		// 平行な面を統合する
		protected bool mergeParallelFaces()
		{
			// CTol is set to 1.74e-05 for the parallel and containment tests and restored at the
			// end.
			var old = Tolerance2.CTol;
			Tolerance2.CTol = 1.74e-05;

			var bMerge = false;

			// An edge between two coplanar outer faces is removed when isSafeEdgeRemove allows it,
			// joining the two faces. Walking backwards keeps the lower indices valid while edges
			// are removed.
			for (var i = m_edges.Count - 1; i >= 0; i--)
			{
				var edge = m_edges[i];
				if (edge.faceNumbers.Count == 2)
				{
					var faces = edge.getFaces();
					if (faces[0].isFace() && faces[1].isFace())
					{
						var plane1 = faces[0].getPlane();
						var plane2 = faces[1].getPlane();
						if (plane1 != null && plane2 != null)
						{
							var zVector = plane2.zVector;
							var zVector2 = plane1.zVector;
							if (zVector2.isParallel(ref zVector))
							{
								var location = plane2.location;
								if (plane1.contains(ref location) &&
									faces[0].isSafeEdgeRemove(faces[1], edge))
								{
									edge.@remove();
									bMerge = true;
								}
							}
						}
					}
				}
			}

			// healing merges the collinear edge pairs left by the merge. Edges that no face uses
			// any more are then removed.
			healing();

			for (int i = m_edges.Count - 1; i >= 0; --i)
			{
				var edge = m_edges[i];
				if (edge.faceNumbers.Count < 1)
				{
					edge.@remove();
				}
			}

			Tolerance2.CTol = old;

			return bMerge;
		}

		private static void addCurvesRecurrent(GbObject go, List<Ge3dCurve> curves)
		{
			// Curves are added directly and other geometry is exploded into curves. Composites are
			// walked recursively, skipping children that are neither geometry nor composite.
			if (go.isGeometry())
			{
				var g = ((GbGeometry)go).geometry;
				if (g.isCurve())
				{
					curves.Add((Ge3dCurve)g);
				}
				else
				{
					var gcs = ((IGe3dEntity)g).explode();
					if (gcs != null)
					{
						curves.AddRange(gcs);
					}
				}
			}
			else
			{
				if (!go.isComposite())
				{
					return;
				}

				var obj = (GbComposite)go;
				foreach (var go2 in obj)
				{
					if (go2.isGeometry() || go2.isComposite())
					{
						addCurvesRecurrent(go2, curves);
					}
				}
			}
		}

		internal override bool setSGTriangles(GlRenderingContext rc, GbGraphicsWork buffer, GbMaterial material, SGMeshHelperWrap meshHelper)
		{
			using (new Lock(StObject.GlobalLocker))
			using (new Lock(StObject.GlobalLocker2))
			{
				GbTexture texture = null;
				if (material != null)
				{
					texture = material.texture;
				}
				// UVs are regenerated from the material texture unless they are locked.
				if (!m_lockTextureCoords)
				{
					setupTextureCoords(texture);
				}
				var solid = m_smooth;
				// Smoothing is turned off for a transparent texture.
				if (solid && texture != null && texture.isTransparent)
				{
					solid = false;
				}
				var indexedFaceSet = this.asIndexedFaceSet(buffer, null, texture, solid, false);
				if (indexedFaceSet == null) return false;

				// The face set's coordinates are locked before rendering, so the UVs already
				// prepared here are passed on. Returns false when conversion yields nothing.
				indexedFaceSet.lockTextureCoords = true;
				var rtn = indexedFaceSet.setSGTriangles(rc, buffer, material, meshHelper);

				return rtn;
			}
		}

		unsafe internal void CreateSGMeshes(GlRenderingContext rc, GbGraphicsWork buffer, SGMeshHelper* meshHelper, GbMaterial material, GbObject obj)
		{
			foreach (var f in m_faces)
			{
				// Only outer faces create meshes; loop entries are skipped.
				if (f.isFace())
				{
					f.createSGMesh(rc, buffer, meshHelper, material, obj);
				}
			}
		}

		unsafe internal void CreateSGLines(GlRenderingContext rc, GbGraphicsWork buffer, SGMeshHelper* meshHelper, GraphicsPen pen, GbObject obj)
		{
			foreach (var e in m_edges)
			{
				// Each edge adds its own line geometry.
				e.createSGLines(rc, buffer, meshHelper, pen, obj);
			}
		}
	}
}
