using System;
using System.Collections.Generic;

namespace Dramelia
{
	/// <summary>
	/// many faces to one 3d solid. 1999.6.17
	/// </summary>
	public class Ge3dMakeSolid : Dramelia.StPL.StObject
	{
		/// <summary>
		/// face list.
		/// </summary>
		public List<Face> m_faces;

		/// <summary>
		/// vertices list.
		/// </summary>
		public List<Vertex> m_vertices;

		/// <summary>
		/// edge list.
		/// </summary>
		public List<Edge> m_edges;

        public List<Ge3dMakeSolid.Vertex> vertices { get { return m_vertices; } set { m_vertices = value; } }

        /// <summary>
        /// 面積がほぼ0の三角形を計算しない.
        /// </summary>
        public static bool ExclusionZeroTriangles = true;

		///<summary>
		///set face and vertices 1999.6.19 .
		///</summary>
		public void addFace(int[] idx)
		{
			Vertex v0, v1, v2;
			Edge eh0, eh1, eh2;
			Face face;

			int i = idx[0];
			int j = idx[1];
			int k = idx[2];
			// new edge
			if (ExclusionZeroTriangles)
			{
				Ge3dPoint p0, p1, p2;
				p0 = m_vertices[i].point;
				p1 = m_vertices[j].point;
				p2 = m_vertices[k].point;

				double a, b, c, s;
				a = p0.distance(ref p1);
				b = p1.distance(ref p2);
				c = p2.distance(ref p0);

				s = (a + b + c) * 0.5;

				// Heron's formula: s is half the perimeter and the root is the area. Sides 3, 4, 5
				// give s = 6 and area √(6·3·2·1) = 6. A triangle under 1e-06 adds no edges and no
				// face.
				if (Math.Sqrt(Math.Max(0.0, (s - a) * s * (s - b) * (s - c))) < 1e-06)
				{
					return;
				}
			}

			v0 = m_vertices[i];
			v1 = m_vertices[j];
			v2 = m_vertices[k];

			// There is one half-edge per corner, running from its vertex to the next one's vertex.
			// index always equals the position in m_edges.
			eh0 = new Edge(v0);
			eh0.index = m_edges.Count;
			m_edges.Add(eh0);

			eh1 = new Edge(v1);
			eh1.index = m_edges.Count;
			m_edges.Add(eh1);

			eh2 = new Edge(v2);
			eh2.index = m_edges.Count;
			m_edges.Add(eh2);

			// The ring follows idx order i, j, k, so that order fixes the face's winding.
			eh0.next = eh1;
			eh0.prev = eh2;

			eh1.next = eh2;
			eh1.prev = eh0;

			eh2.next = eh0;
			eh2.prev = eh1;

			// new face
			face = new Face(eh0);
			face.index = m_faces.Count;
			m_faces.Add(face);
			eh0.face = face;
			eh1.face = face;
			eh2.face = face;
		}

		///<summary>
		/// set vertices 1999.6.11 .
		///</summary>
		public Vertex addVertex(Ge3dPoint v, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool existCheck)
		{
			if (existCheck)
			{
				// This is a linear scan that returns the first vertex within 2e-06, so a
				// near-duplicate resolves to the earlier vertex.
				int i = getIndex(v);
				if (i >= 0) return m_vertices[i];
			}
			Vertex vertex = new Vertex(v);
			vertex.index = m_vertices.Count;
			m_vertices.Add(vertex);
			return vertex;
		}

        ///<summary>
        /// vertexのIndexを返却 1999.6.23.
        ///</summary>
        public int getIndex(Ge3dPoint v)
        {
            int i, n;
            n = m_vertices.Count;
            for (i = 0; i < n; i++)
            {
                if (v.Equals(ref m_vertices[i].point, 2e-06))
                {
                    return i;
                }
            }
            return -1;
        }

		///<summary>
		///1 faceに3つの頂点がある場合、頂点がedgeの中腹にあれば、edgeを分ける. 1999.6.16 .
		///</summary>
		public void divisionFace()
		{
			// Faces are split in place. Splitting edge A→B of triangle A,B,C at P leaves A,P,C and
			// adds triangle B,C,P.
			Edge e0;
			int v;

			// The bound is read each time round, so the triangles divisionEdge appends are walked too.
			for (int i = 0; i < m_faces.Count; i++)
			{
				var face = m_faces[i];
				e0 = face.edge;

				do
				{
					// edgeの中腹に頂点があるか
					v = divisionPoint(e0);
					// An edge with no inner vertex is passed over, so every edge of this face is
					// checked.
					if (v < 0)
					{
						e0 = e0.next;
						continue;
					}
					// edge を分ける
					divisionEdge(e0, m_vertices[v].point);
					// The face starts at A→P from now on, as its old start edge may have gone to
					// the new triangle; the walk ends when it comes back round to A→P.
					face.edge = e0;

					// After a split the face is still a triangle, and next is the new edge P→C, so
					// that edge is tested too.
					e0 = e0.next;
				} while (e0 != face.edge); // 1faceが3以上になるまでloop
			}
		}

		///<summary>
		///頂点がedgeの中腹にあるか 1999.6.18 .
		///</summary>
		public int divisionPoint(Edge edge)
		{
			int i;
			double distS, distE, distL;
			Ge3dLine line;
			Ge3dBox box;
			Ge3dPoint start, end, tmp;

			start = edge.vertex.point;
			end = edge.next.vertex.point;

			box = new Ge3dBox();
			line = new Ge3dLine(ref start, ref end);

			line.boundingBox(box, null);

			for (i = 0; i < m_vertices.Count; i++)
			{
				// Endpoints are skipped by reference; another vertex at the same spot is rejected
				// by the 1e-06 end distances below.
				if (m_vertices[i] == edge.vertex || m_vertices[i] == edge.next.vertex)
				{
					continue;
				}
				tmp = m_vertices[i].point;
				// edgeの中腹に頂点があるかチェック
				if (box.containsOrTouches(ref tmp))
				{
					Ge3dPoint foot = default(Ge3dPoint);
					double t;
					t = line.perpendicular(ref tmp, ref foot);
					if (!double.IsNaN(t))
					{
						if (t > 0.0 && t < 1.0)
						{
							distL = line.distance(ref tmp);
							distS = tmp.distance(ref start);
							distE = tmp.distance(ref end);
							// Returns the first vertex in list order that lies within 1e-06 of the
							// line and more than 1e-06 from both ends.
							if (distL < 1e-06 && distS > 1e-06 && distE > 1e-06)
							{
								return i;
							}
						}
					}
				}
            }
			return -1;
		}

		/// <summary>
		///  エッジを頂点で分割 1999.6.18 .
		/// </summary>
		public void divisionEdge(Edge edge0, Ge3dPoint point)
		{
			Edge s1, s2, s3;
			// With edge0 = A→B, s0 = B→C, e0 = C→A and P on A–B, the result is A→P, P→C, C→A plus
			// B→C, C→P, P→B. P→C and C→P are paired directly.
			Edge s0 = edge0.next;
			Edge e0 = edge0.prev;

			// edge.vertexとedge.next.vertexの中間の
			//  vertex new点を求める
			Vertex v = addVertex(point, true);

			s1 = new Edge(v);
			s1.index = m_edges.Count;
			m_edges.Add(s1);

			// shared edge
			edge0.next = s1;
			e0.prev = s1;
			s1.next = e0;
			s1.prev = edge0;
			s1.face = edge0.face;

			// new edge パターン１
			s2 = new Edge(e0.vertex);
			s2.index = m_edges.Count;
			m_edges.Add(s2);

			s3 = new Edge(v);
			s3.index = m_edges.Count;
			m_edges.Add(s3);

			// new face
			Face face = new Face(s2);
			face.index = m_faces.Count;
			m_faces.Add(face);

			if (edge0.face.edge == s0)
			{
				edge0.face.edge = edge0;
			}

			s0.next = s2;
			s0.prev = s3;

			s2.next = s3;
			s2.prev = s0;

			s3.next = s0;
			s3.prev = s2;

			s2.face = face;
			s3.face = face;
			s0.face = face;

			// shared edge
			s1.pair = s2;
			s2.pair = s1;

			// The old partner of A→B matches neither half, so both halves look up their partners
			// again.
			setEdgePair(edge0);
			setEdgePair(s3);
		}

		///<summary>
		/// set edgePair 1999.6.20 .
		///</summary>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public bool setEdgePair(Edge edge)
		{
			// The old pairing is cleared on both sides first, then the first edge running the
			// opposite way is taken. false means the edge is open.
			clearEdgePair(edge);
			foreach (Edge e in m_edges)
			{
				if (e != edge)
				{
					if (e.vertex == edge.next.vertex)
					{
						if (e.next.vertex == edge.vertex)
						{
							e.pair = edge;
							edge.pair = e;
							return true;
						}
					}
				}
			}
			return false;
		}

		///<summary>
		/// set edgePair 1999.6.11 .
		///</summary>
		public int setEdgePair()
		{
			int num = 0;
			// Returns the count of open half-edges; 0 means every edge has a partner. Each edge
			// scans all edges.
			foreach (Edge e in m_edges)
			{
				if (!setEdgePair(e)) num++;
			}
			return num;
		}

		///<summary>
		/// clear edge 1999.6.20 .
		///</summary>
		public void clearEdgePair(Edge edge)
		{
			Edge edge0 = edge.pair;
			if (edge0 != null)
			{
				edge0.pair = null;
				edge.pair = null;
			}
		}

		///<summary>
		/// 面を反転する 1999.6.19 .
		///</summary>
		public void reverseFace(Edge e0)
		{
			Edge e1, e2;
			e1 = e0.next;
			e2 = e0.prev;

			// Each edge keeps its start vertex, so all three directions flip and every pair must
			// be looked up again. This only holds for three-edge rings.
			e0.next = e2;
			e0.prev = e1;
			e1.next = e0;
			e1.prev = e2;
			e2.next = e1;
			e2.prev = e0;

			setEdgePair(e0);
			setEdgePair(e1);
			setEdgePair(e2);
		}

		///<summary>
		/// 面を反転する 1999.6.19 .
		///</summary>
		public void reverseFace()
		{
			Edge e0;

			foreach (Face face in m_faces)
			{
				e0 = face.edge;
				int num = (e0.pair == null ? 1 : 0)
						+ (e0.next.pair == null ? 1 : 0)
						+ (e0.prev.pair == null ? 1 : 0);

				// Only a face with two or three open edges is flipped; a face with one open edge
				// is left as is.
				if (num > 1)
				{
					reverseFace(e0);
				}
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public Ge3dMakeSolid(int numFace, int numPoints)
		{
            // Edge capacity is numFace*3, three half-edges per face. The parameterless constructor
            // leaves all lists null until they are set through the properties.
            m_vertices = new List<Vertex>(numPoints);
            m_faces = new List<Face>(numFace);
			m_edges = new List<Edge>(numFace * 3);
		}

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public Ge3dMakeSolid()
        {
        }

		#region Member

		/// <summary>
		/// Get and/or set faces
		/// </summary>
		public List<Face> faces
		{
			get
			{
				return m_faces;
			}
			set
			{
				m_faces = value;
			}
		}

		/// <summary>
		/// Get and/or set edges 
		/// </summary>
		public List<Edge> edges
		{
			get
			{
				return m_edges;
			}
			set
			{
				m_edges = value;
			}
		}

		#endregion

		#region Class Member

		/// <summary>
		/// Class vertex
		/// </summary>
		public class Vertex
		{
			///<summary>
            ///prive field
            ///</summary>
            public Ge3dPoint point;
			public Edge edge;
			public int index;

			///<summary>
			/// constructor
			///</summary>
			public Vertex(Ge3dPoint p)
			{
				point = p;
			}

			public Vertex()
			{
			}
		}

		/// <summary>
		/// Class face
		/// </summary>
		public class Face
		{
			///<summary>
			///prive field
			///</summary>
			public Edge edge;
			public int index;

			///<summary>
			/// constructor
			///</summary>
			public Face(Edge e)
			{
				edge = e;
			}

			public Face()
			{
			}
		}

		/// <summary>
		/// Class edge
		/// </summary>
		public class Edge
		{
			///<summary>
			///prive field
			///</summary>
			public Vertex vertex;
			public Face face;
			public Edge pair;
			public Edge next;
			public Edge prev;
			public int index;

			///<summary>
			/// constructor
			///</summary>
			public Edge(Vertex v)
			{
				vertex = v;
				// A vertex keeps the first edge built from it; later edges do not replace it.
				if (v.edge == null)
				{
					v.edge = this;
				}
			}

			public Edge()
			{
			}
		}
		#endregion

		#region Member function
		/// <summary>
		/// create solid
		/// </summary>
		public Ge3dSolid createSolid()
		{
			// The order matters: pair, split at stray vertices, re-pair, then flip faces at most
			// twice with a re-pair after each. Returns null if any edge is still open.
			if (setEdgePair() > 0)
			{
				divisionFace();
				if (setEdgePair() > 0)
				{
					reverseFace();
					if (setEdgePair() > 0)
					{
						reverseFace();
						if (setEdgePair() > 0)
						{
							return null;
						}
					}
				}
			}
			List<Ge3dPoint[]> triangles = new List<Ge3dPoint[]>(m_faces.Count);
			foreach (Face face in m_faces)
			{
				Ge3dPoint[] p = new Ge3dPoint[3];
				Edge edge = face.edge;
				// Corners are read as edge, next, prev so each triangle keeps the face's winding.
				p[0] = edge.vertex.point;
				p[1] = edge.next.vertex.point;
				p[2] = edge.prev.vertex.point;
				triangles.Add(p);
			}
			return Ge3dSolid.FromTriangles(triangles);
		}

		/// <summary>
		/// dump solid
		/// </summary>
		public GbGroup dumpSolid()
		{
			// This splits edges in m_faces and m_edges permanently but does no pairing or
			// flipping.
			divisionFace();
			GbGroup m_Group = new GbGroup();

			foreach (Face face in m_faces)
			{
				Ge3dPoint[] p = new Ge3dPoint[3];
				Edge edge = face.edge;
				p[0] = edge.vertex.point;
				p[1] = edge.next.vertex.point;
				p[2] = edge.prev.vertex.point;
				Ge3dPolyline poly = new Ge3dPolyline(p, true);
				m_Group.add(new Gb3dPolyline(poly));
			}
			return m_Group;
		}

		/// <summary>
		/// is solid(hole 1999.6.21)  1999.6.20 .
		/// </summary>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public bool isSolid(int hole, int genus)
		{
			int N, F, H, G;
			N = m_vertices.Count;
			F = m_edges.Count / 2;
			H = hole;
			G = genus;
			// Euler-Poincaré, with F holding the edge count (half-edges / 2). A tetrahedron has 4
			// vertices, 12 half-edges and 4 faces: 4 − 6 + 4 = 2.
			return (N - F - H + m_faces.Count == 2 - G * 2);
		}

		/// <summary>
		/// is solid 1999.6.25 .
		/// </summary>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public bool isSolid()
		{
			return (m_vertices.Count - m_edges.Count / 2 + m_faces.Count == 2);
		}

		/// <summary>
		/// get genus 1999.6.25 .
		/// </summary>
		public int getGenus()
		{
			// Genus comes from χ = V − E + F with integer division: χ = 2 gives 0, χ = 0 gives 1.
			return 1 - (m_vertices.Count - m_edges.Count / 2 + m_faces.Count) / 2;
		}
		#endregion
    }

}
