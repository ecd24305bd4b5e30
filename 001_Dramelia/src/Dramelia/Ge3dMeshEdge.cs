/*
 * Represents one mesh edge by holding its owning mesh, its own slot number and the slot numbers of
 * its two end vertices and of the faces it borders, turning these numbers into objects through the
 * mesh's vertex and face lists when needed. Its geometry is either an explicit curve or, when none
 * is held, a straight line built lazily from the two vertex points. Splitting shortens this edge,
 * adds a second edge to the mesh and rewires vertex and face links, while removal first merges
 * coplanar neighbouring faces and splits looped faces before unlinking the edge everywhere. The
 * edge also writes its numbers in two binary formats and emits a two-point line for display.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Dramelia.StPL;

namespace Dramelia
{
	public partial class Ge3dMeshEdge : GeGeometry
	{
		// メンバ変数
		private Ge3dMesh m_mesh;		// メッシュ
		/// <summary>
		/// Stays -1 until assigned and goes back to -1 in removeList; removeOperation matches face
		/// edge numbers against it, so it must equal this edge's slot in the mesh.
		/// </summary>
		private int m_index;			// 配列内の位置
		/// <summary>
		/// Slot in m_mesh.vertices, or -1 when unset; startVertex and endVertex need m_mesh set and
		/// a valid number.
		/// </summary>
		private int m_startVertexNo;	// 始点頂点の配列内の位置
		private int m_endVertexNo;		// 終点頂点の配列内の位置
		/// <summary>
		/// Slots in m_mesh.faces; addFaceList keeps it free of duplicates, but the setter and both
		/// readers add numbers unchecked.
		/// </summary>
		private List<int> m_faceNumbers;// 面の配列内の位置
		/// <summary>
		/// When null, getCurve builds a straight line from the two vertex points and caches it
		/// here.
		/// </summary>
		private Ge3dCurve m_curve;		// 曲線を使う時

		// 複写
		public Ge3dMeshEdge Duplicate()
		{
			return (Ge3dMeshEdge)this.Clone();
		}
		// 複写
		public Ge3dMeshEdge clone()
		{
			// MemberwiseClone is shallow, so the copy shares the face number list and the curve
			// object with this edge until postCopy replaces them.
			return (Ge3dMeshEdge)this.MemberwiseClone();
		}

		// 構築
		public Ge3dMeshEdge(Ge3dMeshVertex s, Ge3dMeshVertex e, Ge3dCurve curve)
		{
			m_mesh = null;					// メッシュ
			m_index = -1;					// 配列内の位置
			// Only the vertices' slot numbers are kept, so the edge follows whatever vertex later
			// sits in those slots.
			m_startVertexNo = s.index;		// 始点頂点の配列内の位置
			m_endVertexNo = e.index;		// 終点頂点の配列内の位置
			m_faceNumbers = new List<int>();
			// 形状
			m_curve = curve;
		}

		// 構築
		public Ge3dMeshEdge()
		{
			m_mesh = null;					// メッシュ
			m_index = -1;					// 配列内の位置
			m_startVertexNo = -1;			// 始点頂点の配列内の位置
			m_endVertexNo = -1;				// 終点頂点の配列内の位置
			m_faceNumbers = new List<int>();
			m_curve = null;
		}

		// プロパティ
		public Ge3dMesh mesh
		{
			get { return m_mesh; }
			set { m_mesh = value; }
		}
		public Ge3dCurve curve
		{
			get { return m_curve; }
			set { m_curve = value; }
		}
		public int index
		{
			get { return m_index; }
			set { m_index = value; }
		}
		public int startVertexNo
		{
			get { return m_startVertexNo; }
			set { m_startVertexNo = value; }
		}
		public int endVertexNo
		{
			get { return m_endVertexNo; }
			set { m_endVertexNo = value; }
		}
		public Ge3dMeshVertex startVertex
		{
			get { return m_mesh.vertices[m_startVertexNo]; }
		}
		public Ge3dMeshVertex endVertex
		{
			get { return m_mesh.vertices[m_endVertexNo]; }
		}
		public List<int> faceNumbers
		{
			get { return m_faceNumbers; }
			set { m_faceNumbers = value; }
		}

		// 辺が属する面を求める
		public List<Ge3dMeshFace> getFaces()
		{
			List<Ge3dMeshFace> list = new List<Ge3dMeshFace>();
			// Numbers at or beyond the current face count are skipped, so stale entries are
			// dropped from the result instead of throwing.
			int i, count = m_mesh.faces.Count;

			foreach (int index in m_faceNumbers)
			{
				i = (int)index;
				if (i < count)
					list.Add(m_mesh.faces[i]);
			}

			return list;
		}

		// 辺から曲線を抽出する
		public Ge3dCurve getCurve()
		{
			// The line is cached, so later moves of the vertices do not change it until m_curve is
			// replaced, as merge does.
			if (m_curve == null)
				m_curve = new Ge3dLine(ref startVertex.point, ref endVertex.point);
			return m_curve;
		}
	
		// 辺が属する面を配列に加える
		public void addFaceList(Ge3dMeshFace f)
		{
			Debug.Assert(0 <= f.index);
			if (!m_faceNumbers.Contains(f.index)) m_faceNumbers.Add(f.index);
		}

		// 辺が属する面を配列から削除する
		public void removeFaceList(Ge3dMeshFace f)
		{
			Debug.Assert(0 <= f.index);
			// List.Remove deletes only the first matching number.
			m_faceNumbers.Remove(f.index);
		}

		// 辺で繋がっている頂点のインデックスの取得
		public int getOppositeVertexNumber(Ge3dMeshVertex v)
		{
			if (v.index == m_startVertexNo)
				return m_endVertexNo;
			if (v.index == m_endVertexNo)
				return m_startVertexNo;
			// -1 when v is neither end; getOpposite turns this into null.
			return -1;
		}
		// 辺で繋がっている頂点を取得
		public Ge3dMeshVertex getOpposite(Ge3dMeshVertex v)
		{
			int i = this.getOppositeVertexNumber(v);
			if (0 <= i) return m_mesh.vertices[i];
			return null;
		}

		// 平面で分割する
		public Ge3dMeshEdge divisionBy(Ge3dPlane plane)
		{
			Ge3dMeshEdge edge = null;

			if (m_mesh != null)
			{
				Ge3dLine line = this.getCurve() as Ge3dLine;
				Ge3dPoint point = new Ge3dPoint();
				// A new vertex is created only when the edge's segment meets the plane; otherwise
				// null is returned and nothing changes.
				if (plane.intersectWithLineSegment(line, ref point))
				{
					edge = this.divisionBy(m_mesh.createVertex(point));
				}
			}

			return edge;
		}
		// 頂点で分割する
		public Ge3dMeshEdge divisionBy(Ge3dMeshVertex v)
		{
			List<Ge3dCurve> list;
			Ge3dMeshEdge retEdge;
			Ge3dMeshVertex vv;

			// 線分を分割する(子線分同士も判定する)
			if (null == (list = GeFunction.DivisionCurve(this.getCurve(), ref v.point)))
				return null;
			
			// 新しい曲線(線分)を格納する
			m_curve = list[0];

			// 新しい辺から参照されている頂点を目標の頂点に変更する
			vv = this.endVertex;

			// 新しい辺をメッシュの配列に加える
			retEdge = new Ge3dMeshEdge(v, vv, list[1]);
			// vv was read before m_endVertexNo is overwritten below; reading endVertex afterwards
			// would give v instead of the old end.
			m_mesh.addEdgeList(retEdge);

			// 新しい辺から参照される頂点を変更する
			vv.removeEdgeList(this);
			// The old end vertex now belongs to the new half, not to this edge.
			vv.addEdgeList(retEdge);

			// 元々の辺の終点を分割した頂点に設定する
			this.m_endVertexNo = v.index;

			// 古い方の頂点リストを登録する
			v.addEdgeList(this);
			// v joins both halves, so it ends up with at least two edges.
			v.addEdgeList(retEdge);

			// 新しい辺の面の情報をコピーし、面からも参照されるようにする
			retEdge.m_faceNumbers = new List<int>(m_faceNumbers);

			// The new half gets its own copy of the face list, and each bordering face is then
			// given v and both halves.
			foreach (Ge3dMeshFace face in getFaces())
			{
				face.divisionBy(v, this, retEdge);
			}

			return retEdge;
		}

		// 自分の頂点から他方の頂点へのベクトルを求める。
		public Ge3dPoint getVector(Ge3dMeshVertex v)
		{
			Ge3dMeshVertex u, w;
			if (v.index == m_startVertexNo)
			{
				u = startVertex;
				w = endVertex;
			}
			else
			{
				u = endVertex;
				w = startVertex;
			}

			// Points from v's end toward the other end; a vertex that is not the start is handled
			// as the end. For start (0,0,0) and end (3,4,0), v at the end gives (-0.6,-0.8,0).
			Ge3dPoint vec = w.point - u.point;
			return vec.unitVector();
		}

		// 自分のベクトルを求める
		public Ge3dPoint getVector()
		{
			Ge3dMeshVertex v = startVertex;
			Ge3dPoint vec = endVertex.point - v.point;
			return vec.unitVector();
		}

		// 長さを求める
		public double getLength()
		{
			Ge3dMeshVertex v = startVertex;
			// Straight distance between the end points, not the length of any stored curve.
			return endVertex.point.distance(ref v.point);
		}

		// 外接ボックスを求める
		public void boundingBox(Ge3dBox box, GbProjection projection)
		{
			// Goes through getCurve, so an edge without a curve is measured as its straight line.
			this.getCurve().boundingBox(box, projection);
		}

		// 辺を削除する
		public void remove()
		{
			// The global CTol is set to a fixed value for the plane tests in removeOperation and
			// restored afterwards.
			double ctol = Tolerance2.CTol;
			Tolerance2.CTol = 0.0000174;
			// removeOperation must run first because it reads the face and mesh links that
			// removeList clears.
			this.removeOperation();
			this.removeList();
			Tolerance2.CTol = ctol;
		}

		public void removeList()
		{
			// After this call m_faceNumbers is null, so getFaces or addFaceList need a new list
			// before the edge is reused.
			if (m_mesh != null)
			{
				// 自身へのリンクを削除
				foreach (Ge3dMeshFace val in this.getFaces())
					val.removeEdgeList(this);

				// 自身から参照されているリストを削除
				if (m_startVertexNo != -1)
					this.startVertex.removeEdgeList(this);
				if (m_endVertexNo != -1)
					this.endVertex.removeEdgeList(this);
				m_mesh.removeEdgeList(this);
			}

			// 値のクリア
			m_mesh = null;		// メッシュ
			m_index = -1;		// 配列内の位置
			m_startVertexNo = -1;	// 始点頂点の配列内の位置
			m_endVertexNo = -1;		// 終点頂点の配列内の位置
			m_faceNumbers = null;
			m_curve = null;
		}

		public void removeOperation()
		{
			Ge3dMeshFace[] faces;
			int index, i, j, k;
			List<Ge3dMeshFace> loops;
			Ge3dMeshFace v, m = null, newF, tmp;
			int faceCount, loopCount, edgeCount;
			double maxArea, area;

			Ge3dPlane p1, p2;

			// The faces are copied into an array so that merged entries can be set to null and
			// skipped later.
			List<Ge3dMeshFace> list = this.getFaces();
			faceCount = list.Count;
			faces = new Ge3dMeshFace[faceCount];
			list.CopyTo(faces);

			// 面とみなせる面を結合する
			for (i = 0; i < faceCount - 1; i++)
			{
				if (null != (p1 = faces[i].getPlane()))
				{
					for (j = i + 1; j < faceCount; j++)
					{
						if (null != (p2 = faces[j].getPlane()))
						{
							Ge3dPoint zVector = p2.zVector;
							if (p1.zVector.isParallel(ref zVector))
							{
								Ge3dPoint point = p2.location;
								if (p1.contains(ref point))
								{
									if (faces[i].merge(faces[j], this))
									{
										// 余分な面の削除
										faces[j].remove();
										m = faces[i];
										faces[i] = null;
										faces[j] = null;
										break;
									}
								}
							}
						}
					}
				}
				// 面が見つかった
				if (null != m) break;
			}
			// ループの作成
			for (i = 0; i < faces.Length; i++)
			{
				// Every face still in the array is removed at the end, and faces listing this edge
				// more than once are rebuilt into new faces first.
				if ((v = faces[i]) != null)
				{
					if (v.edgeNumbers != null)
					{
						// ループを分割する
						if (v.edgeNumbers.Contains(m_index))
						{
							// Counts how often this edge appears in the face's edge list; for
							// numbers [3,5,3,7] and m_index 3 the count is 2, meaning both sides
							// of the edge lie on the same face.
							edgeCount = 0;
							foreach (int no in v.edgeNumbers)
							{
								if (no == m_index) edgeCount++;
							}
							if (1 < edgeCount)
							{
								// ループを切り裂く
								if (null != (loops = v.rebuildFromEdges(this)))
								{
									loopCount = loops.Count;
									newF = loops[0];
									// 一番最初の面を目標の面とする
									index = 0;
									newF.mesh = m_mesh;
									if (0 < (area = newF.getArea()))
									{
										maxArea = area;
									}
									else
									{
										maxArea = -area;
									}
									// 一番外側のループの探索
									for (j = 1; j < loopCount; j++)
									{
										tmp = loops[j];
										tmp.mesh = m_mesh;
										area = tmp.getArea();
										if (area < 0)
										{
											area = -area;
										}
										// Strict comparison keeps the earlier loop on ties; areas
										// -4, 9, -9 give index 1.
										if (maxArea < area)
										{
											index = j;
											maxArea = area;
										}
									}
									tmp = loops[index];
									// The outer loop is added to the mesh and registered on each
									// of its edges.
									m_mesh.addFaceList(tmp);
									foreach (Ge3dMeshEdge clsEdge in tmp.getEdges())
										clsEdge.addFaceList(tmp);
									for (k = 0; k < loopCount; k++)
									{
										if (k != index)
										{
											newF = loops[k];
											// Every other loop is reversed, added to the mesh and
											// attached to the outer face as a hole.
											newF.reversed();
											m_mesh.addFaceList(newF);
											foreach (Ge3dMeshEdge clsEdge in newF.getEdges())
												clsEdge.addFaceList(newF);
											tmp.addLoop(newF);
										}
									}
								}
							}
						}
					}
					// 面を削除する
					v.remove();
				}
			}
			// 親ループのキャッシュをクリアする
			if (m != null && m.isLoop())
			{
				// The merged face's parent has its cached polygon and area reset so they are not
				// reused from before the merge.
				tmp = m.parentLoop;
				tmp.poly = null;
				tmp.area = 0;
			}
		}

		[return: MarshalAsAttribute(UnmanagedType.U1)]
		public bool linkTest()
		{
			foreach (Ge3dMeshFace face in getFaces())
			{
				// True when every bordering face lists this edge's slot, and also when there are
				// no faces.
				if (!face.edgeNumbers.Contains(m_index))
					return false;
			}
			return true;
		}

		[return: MarshalAsAttribute(UnmanagedType.U1)]
		public bool hasVertex(Ge3dMeshVertex v)
		{
			if (m_startVertexNo == v.index) return true;
			if (m_endVertexNo == v.index) return true;
			return false;
		}

		// 辺が持っている頂点を置き換える
		[return: MarshalAsAttribute(UnmanagedType.U1)]
		public bool replaceVertex(Ge3dMeshVertex oldV, Ge3dMeshVertex newV)
		{
			bool ret = false;

			// Only the first matching end is replaced, so an edge whose ends both equal oldV
			// changes only its start; vertex edge lists are updated only when a swap happened.
			if (m_startVertexNo == oldV.index)
			{
				m_startVertexNo = newV.index;
				ret = true;
			}
			else if (m_endVertexNo == oldV.index)
			{
				m_endVertexNo = newV.index;
				ret = true;
			}

			if (ret)
			{
				oldV.removeEdgeList(this);
				newV.addEdgeList(this);
			}

			return ret;
		}

		[return: MarshalAsAttribute(UnmanagedType.U1)]
		public bool equalConnectFace(Ge3dMeshEdge e)
		{
			int value;
			// Compares face sets regardless of order: [1,2] and [2,1] are equal.
			if (m_faceNumbers.Count != e.m_faceNumbers.Count)
				return false;
			foreach (int index in e.m_faceNumbers)
			{
				value = (int)index;
				if (!m_faceNumbers.Contains(value))
					return false;
			}
			return true;
		}

		[return: MarshalAsAttribute(UnmanagedType.U1)]
		public bool equalTopology(Ge3dMeshEdge e)
		{
			// The local endVertex holds e's start number; edges (1,4) and (4,1) pass this test in
			// either direction.
			int startVertex = m_startVertexNo, endVertex = e.m_startVertexNo;

			if (startVertex == endVertex)
			{
				if (m_endVertexNo != e.m_endVertexNo)
					return false;
			}
			else if (startVertex == e.m_endVertexNo)
			{
				if (m_endVertexNo != endVertex)
					return false;
			}
			else
			{
				return false;
			}

			return equalConnectFace(e);
		}

		// 辺をマージする
		[return: MarshalAsAttribute(UnmanagedType.U1)]
		public bool merge(Ge3dMeshVertex v, Ge3dMeshEdge e)
		{
			// The end shared with v moves to e's far end, and the curve is rebuilt as a straight
			// line, dropping any earlier curve.
			Ge3dMeshVertex ov = e.getOpposite(v);
			if (ov == null) return false;
			if (m_startVertexNo == v.index)
			{
				m_startVertexNo = ov.index;
				ov.addEdgeList(this);
				m_curve = new Ge3dLine(ref startVertex.point, ref endVertex.point);
				return true;
			}
			else if (m_endVertexNo == v.index)
			{
				m_endVertexNo = ov.index;
				ov.addEdgeList(this);
				m_curve = new Ge3dLine(ref startVertex.point, ref endVertex.point);
				return true;
			}

			return false;
		}

		public override StObject postCopy()
		{
			// Detaches the copy from its mesh and gives it its own face number list and a cloned
			// curve.
			m_mesh = null;
			m_index = -1;

			m_faceNumbers = new List<int>(m_faceNumbers);

			Ge3dCurve geo = m_curve;
			if (geo != null)
			{
				Ge3dCurve obj = (Ge3dCurve)geo.Clone();
				m_curve = obj;
			}

			return this;
		}

		// この辺を表示する
		public void expand(GbGraphicsWork buffer, int startIndex, double tol)
		{
			Ge3dPoint pt;
			Ge3dPoint pt2;
			Ge3dMatrix mat;
			Ge3dMatrix mat2;
			Ge3dMatrix bmat;

			// Both global locks are held for the whole buffer update.
			using (new Lock(StObject.GlobalLocker))
			{
				using (new Lock(StObject.GlobalLocker2))
				{
					// A startIndex of 0 clears the buffer before this edge's points are added.
					if (startIndex == 0) buffer.initialize();

					pt = startVertex.point;
					pt2 = endVertex.point;

					bmat = m_mesh.getBlockMatrix();
					Ge3dMatrix invBmat = null;
					// The transposed block matrix serves as its inverse, so each skin matrix is
					// applied in the block's frame as invBmat * mat * bmat.
					if (bmat != null) invBmat = bmat.transposedCopy();
					mat = m_mesh.getSkinMatrix(m_startVertexNo);
					if (mat != null)
					{
						if (bmat != null) mat = invBmat * mat * bmat;
						mat.applyToPoint(ref pt);
					}
					mat2 = m_mesh.getSkinMatrix(m_endVertexNo);
					if (mat2 != null)
					{
						if (bmat != null) mat2 = invBmat * mat2 * bmat;
						mat2.applyToPoint(ref pt2);
					}

					// A Move point followed by a Line point gives one segment.
					buffer.addPoint(ref pt, VertexType.Move);
					buffer.addPoint(ref pt2, VertexType.Line);
				}
			}
		}

		// パラメトリック分析
		[return: MarshalAsAttribute(UnmanagedType.U1)]
		public bool parametric(GbParametricParam param)
		{
			// An edge without a stored curve reports success without any check.
			Ge3dCurve curve = m_curve;
			if (curve != null)
			{
				if (!curve.parametric(param))
					return false;
			}
			return true;
		}

		public override void transformBy(Ge3dMatrix m)
		{
			// Only a stored curve is moved; vertex positions are not changed here.
			Ge3dCurve curve = m_curve;
			if (curve != null)
			{
				curve.transformBy(m);
			}
		}
		public override void transformBy(Ge2dMatrix m)
		{
			Ge3dCurve curve = m_curve;
			if (curve != null)
			{
				curve.transformBy(m);
			}
		}
		public override void translateBy(ref Ge3dPoint v)
		{
			Ge3dCurve curve = m_curve;
			if (curve != null)
			{
				curve.translateBy(ref v);
			}
		}
		public override void translateBy(ref Ge2dPoint v)
		{
			Ge3dCurve curve = m_curve;
			if (curve != null)
			{
				curve.translateBy(ref v);
			}
		}

		// デバッグダンプ
		public void dump()
		{
			Trace.Write("Edge (id = " + m_index);
			Trace.Write("\tstart = " + m_startVertexNo);
			Trace.Write("\tend = " + m_endVertexNo);
			Trace.Write("\tfaces =");
			 foreach (Ge3dMeshFace f in this.getFaces())
				 Trace.Write(" " + f.index);
			Trace.Write(")");
			Trace.Write("\n");
		}

		// 入出力
		public override void writeObject(ObjectWriter writer)
		{
			// Version 1 is written first; readObject skips an old curve record only for versions
			// below 1.
			writer.write7BitEncodedInt(1);
			writer.write7BitEncodedInt(m_index);
			writer.write7BitEncodedInt(m_startVertexNo);
			writer.write7BitEncodedInt(m_endVertexNo);
			writer.write7BitEncodedInt(m_faceNumbers.Count);
			foreach (int no in m_faceNumbers)
			{
				writer.write7BitEncodedInt(no);
			}
		}
		public override void readObject(ObjectReader reader)
		{
			int n, version;
			version = reader.read7BitEncodedInt();
			// Read numbers are appended to the existing face list, which is not cleared first.
			m_index = reader.read7BitEncodedInt();
			m_startVertexNo = reader.read7BitEncodedInt();
			m_endVertexNo = reader.read7BitEncodedInt();

			n = reader.read7BitEncodedInt();
			while (0 < n--)
			{
				m_faceNumbers.Add(reader.read7BitEncodedInt());
			}

			if (version < 1)
			{
				// 旧形式の曲線は読み飛ばす
				if (reader.readBoolean())
				{
					// Old streams hold a flag and then a curve object, which is read and
					// discarded.
					reader.read();
				}
				m_curve = null;
			}
		}

		public virtual void writeToSpeed(BinaryWriter writer)
		{
			using (MemoryStream stream = new MemoryStream(96))
			{
				using (BinaryWriter bw = new BinaryWriter(stream, StSystem.Encoding))
				{
					// readFromSpeed expects a 7-bit length and then exactly that many bytes
					// holding these numbers.
					StObject.Write7BitEncodedInt(bw, m_index);
					StObject.Write7BitEncodedInt(bw, m_startVertexNo);
					StObject.Write7BitEncodedInt(bw, m_endVertexNo);
					StObject.Write7BitEncodedInt(bw, m_faceNumbers.Count);
					foreach (int val in m_faceNumbers)
					{
						StObject.Write7BitEncodedInt(bw, (int)val);
					}
					// ブロック化する
					StObject.WriteToBlock(bw, writer);
				}
			}
		}

		public virtual void readFromSpeed(BinaryReader reader, GbModel model)
		{
			// The whole block is read up front, so the outer reader stays aligned even if parsing
			// stops early; a short block leaves the fields partly filled.
			int size = StObject.Read7BitEncodedInt(reader);
			using (MemoryStream stream = new MemoryStream(reader.ReadBytes(size)))
			{
				using (BinaryReader binReader = new BinaryReader(stream, StSystem.Encoding))
				{
					try
					{
						m_index = StObject.Read7BitEncodedInt(binReader);
						m_startVertexNo = StObject.Read7BitEncodedInt(binReader);
						m_endVertexNo = StObject.Read7BitEncodedInt(binReader);
						// 面番号
						int m = StObject.Read7BitEncodedInt(binReader);
						for (int i = 0; i < m; i++)
						{
							m_faceNumbers.Add(StObject.Read7BitEncodedInt(binReader));
						}
					}
					catch (System.IO.EndOfStreamException)
					{

					}
				}
			}
		}
	}
}
