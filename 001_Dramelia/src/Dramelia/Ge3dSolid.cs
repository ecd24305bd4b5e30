/*
 * Holds a boundary-representation solid as a list of shells, each owning flat lists of vertices,
 * edges and faces that refer to one another by integer index, with -1 meaning "none". Static
 * builders merge coincident points with a face compressor and pass shared vertices and per-face
 * index lists to the Ellano B-rep library or a solid maker. Boolean operations, slicing, volume
 * and box creation convert to a native Ellano solid, run there, convert back and dispose the
 * native objects. Two serialization formats exist, versioned and length-prefixed block, and in
 * both a solid writes its shells, each writing vertices, then edges, then faces. Several builders
 * set the global Tolerance2.Tol to 1e-6 and put the old value back before returning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Dramelia.StPL;
using Dramelia.Ellano;

namespace Dramelia
{
	public partial class Ge3dSolid : GeEntity, IGe3dEntity, IDisposable
	{
		/// <summary>
		/// A face of a shell: its own index, tree links to other faces (parentNo, nextChildNo), the
		/// first edge of its loop, and an optional boundary polyline with a matrix. Bounding boxes,
		/// explode, rendering and face-set output use only faces whose parentNo is -1.
		/// </summary>
		public class Face : StObject 
		{
			int m_index;
			int m_parentNo;
			int m_nextChildNo;
			int m_firstEdgeNo;
			Ge3dPolyline m_surface;
			Ge3dMatrix m_matrix;
			/// <summary>
			/// Goes through StObject.Clone, while clone() below does only a shallow member copy and
			/// never calls postCopy, so its surface and matrix stay shared with the source face.
			/// </summary>
			public Ge3dSolid.Face Duplicate()
			{
				return (Ge3dSolid.Face)this.Clone();
			}
			public Ge3dSolid.Face clone()
			{
				return (Ge3dSolid.Face)this.MemberwiseClone();
			}
			public Face()
			{
				// All four indices start at -1, the value the rest of the code treats as "no such
				// element".
				m_index = -1;
				m_parentNo = -1;
				m_nextChildNo = -1;
				m_firstEdgeNo = -1;
			}
			/// <summary>
			/// Replaces the surface and the matrix with their own clones so a copy no longer shares
			/// them with the face it came from; each member is checked for null on its own, so a
			/// face with neither is left as is.
			/// </summary>
			public override StObject postCopy() 
			{
				Ge3dPolyline surface = m_surface;
				if (surface != null)
				{
					Ge3dPolyline newValue =	(Ge3dPolyline)surface.Clone();
					m_surface =newValue;
				}
				if (m_matrix != null)
				{
					Ge3dMatrix newValue =	(Ge3dMatrix)m_matrix.Clone();
					m_matrix =newValue;
				}

				return this;
			}
			public int index 
			{ 
				get { return m_index; }
				set	{ m_index = value; }
			}
			public int parentNo 
			{ 
				get { return m_parentNo; }
				set	{ m_parentNo = value; }
			}
			public int nextChildNo 
			{ 
				get { return m_nextChildNo; }
				set	{ m_nextChildNo = value; }
			}
			public int firstEdgeNo
			{ 
				get { return m_firstEdgeNo; }
				set	{ m_firstEdgeNo = value; }
			}
			public Ge3dPolyline surface
			{ 
				get { return m_surface; }
				set	{ m_surface = value; }
			}
			public Ge3dMatrix matrix
			{ 
				get { return m_matrix; }
				set	{ m_matrix = value; }
			}
			public override void writeTo(BinaryWriter writer)
			{
				// Versioned layout: version 0, the four indices as 7-bit ints in field order, a
				// bool saying whether geometry follows, then surface and matrix; readFrom consumes
				// exactly this order.
				StObject.WriteVersionNumber(writer, 0); 
				StObject.Write7BitEncodedInt(writer, m_index);
				StObject.Write7BitEncodedInt(writer, m_parentNo);
				StObject.Write7BitEncodedInt(writer, m_nextChildNo);
				StObject.Write7BitEncodedInt(writer, m_firstEdgeNo);
				// One flag covers both objects: whenever a surface is present the matrix is
				// written straight after it, and readFrom reads both under the same flag.
				bool bNextOne = (m_surface != null);
				writer.Write(bNextOne);
				if (bNextOne)
				{
					m_surface.writeTo(writer);
					m_matrix.writeTo(writer);
				}
			}
			public override void readFrom(BinaryReader reader)
			{
				StObject.ReadVersionNumber(reader); 
				m_index = StObject.Read7BitEncodedInt(reader);
				m_parentNo = StObject.Read7BitEncodedInt(reader);
				m_nextChildNo = StObject.Read7BitEncodedInt(reader);
				m_firstEdgeNo = StObject.Read7BitEncodedInt(reader);
				// The surface is cleared before the flag is read, so a record whose flag is false
				// leaves this face without a surface even if it had one before.
				m_surface = null;
				bool bNextOne = reader.ReadBoolean();
				if (bNextOne)
				{
					m_surface = new Ge3dPolyline();
					m_surface.readFrom(reader);
					m_matrix = new Ge3dMatrix();
					m_matrix.readFrom(reader);
				}
			}
			public virtual void writeToSpeed(BinaryWriter writer)
			{
				// Fields go into a private memory stream (96 bytes is only its starting capacity,
				// it grows as needed) and are then passed to WriteToBlock with the outer writer;
				// this format carries no version number.
				using (MemoryStream stream = new MemoryStream(96))
				{
					using (BinaryWriter write = new BinaryWriter(stream,StSystem.Encoding))
					{	
						StObject.Write7BitEncodedInt(write, m_index);
						StObject.Write7BitEncodedInt(write, m_parentNo);
						StObject.Write7BitEncodedInt(write, m_nextChildNo);
						StObject.Write7BitEncodedInt(write, m_firstEdgeNo);
						bool bNextOne = (m_surface != null);
						write.Write(bNextOne);
						if (bNextOne)
						{
							m_surface.writeToSpeed(write);
							m_matrix.writeToSpeed(write);
						}
						WriteToBlock(write, writer);
					  }
				}
			}
			/// <summary>
			/// Reads a 7-bit byte count, then exactly that many bytes, and parses the fields from a
			/// separate reader over those bytes, so the outer reader always ends up just past this
			/// record even if parsing stops early.
			/// </summary>
			public virtual void readFromSpeed(BinaryReader reader, GbModel model)
			{
				MemoryStream s = null;
				int Bytes = StObject.Read7BitEncodedInt(reader);
				s = new MemoryStream(reader.ReadBytes(Bytes));
				using (s)
				{	
					using (BinaryReader read = new BinaryReader(s,StSystem.Encoding))
					{
						// A record that ends early stops the parse at the end-of-stream exception;
						// fields read before that point keep their new values and the rest keep
						// what this object already held.
						try
						{					
							m_index = StObject.Read7BitEncodedInt(read);
							m_parentNo = StObject.Read7BitEncodedInt(read);
							m_nextChildNo = StObject.Read7BitEncodedInt(read);
							m_firstEdgeNo = StObject.Read7BitEncodedInt(read);
							m_surface = null;
							bool bNextOne = read.ReadBoolean();
							if (bNextOne)
							{
								m_surface = new Ge3dPolyline();
								m_surface.readFromSpeed(read, model);
								m_matrix = new Ge3dMatrix();
								m_matrix.readFromSpeed(read, model);
							}
						}
						catch (System.IO.EndOfStreamException)
						{
						}
					  }
				}
			}
		}
		/// <summary>
		/// An edge of a shell: indices of its opposite edge, its vertex, its face, and the previous
		/// and next edges of its loop, plus a 2D curve that is always serialized and an optional 3D
		/// curve.
		/// </summary>
		public class Edge : StObject 
		{
			int m_index;
			int m_oppositeNo;
			int m_vertexNo;
			int m_faceNo;
			int m_prevEdgeNo;
			int m_nextEdgeNo;
			Ge3dPolyline m_curve3D;
			Ge2dPolyline m_curve2D;
			/// <summary>
			/// Same copy pair as on Face: Duplicate uses StObject.Clone, clone() is a shallow
			/// member copy that leaves both curves shared.
			/// </summary>
			public Ge3dSolid.Edge Duplicate()
			{
				return (Ge3dSolid.Edge)this.Clone();
			}
			public Ge3dSolid.Edge clone()
			{
				return (Ge3dSolid.Edge)this.MemberwiseClone();
			}
			public Edge()
			{
				m_index = -1;
				m_oppositeNo = -1;
				m_vertexNo = -1;
				m_faceNo = -1;
				m_prevEdgeNo = -1;
				m_nextEdgeNo = -1;
			}
			/// <summary>
			/// The 2D curve is cloned without a null check, matching the serializers, which always
			/// write and read one; the 3D curve is cloned only when present.
			/// </summary>
			public override StObject postCopy() 
			{
				Ge2dPolyline temp = (Ge2dPolyline)m_curve2D.Clone();
					m_curve2D =temp;
				Ge3dPolyline curve3D = m_curve3D;
				if (curve3D != null)
				{
					Ge3dPolyline newValue =	(Ge3dPolyline)curve3D.Clone();
					m_curve3D =newValue;
				}

				return this;
			}
			public int index 
			{ 
				get { return m_index; }
				set	{ m_index = value; }
			}
			public int oppositeNo 
			{ 
				get { return m_oppositeNo; }
				set	{ m_oppositeNo = value; }
			}
			public int vertexNo
			{ 
				get { return m_vertexNo; }
				set	{ m_vertexNo = value; }
			}
			public int faceNo
			{ 
				get { return m_faceNo; }
				set	{ m_faceNo = value; }
			}
			public int prevEdgeNo
			{ 
				get { return m_prevEdgeNo; }
				set	{ m_prevEdgeNo = value; }
			}
			public int nextEdgeNo
			{ 
				get { return m_nextEdgeNo; }
				set	{ m_nextEdgeNo = value; }
			}
			public Ge3dPolyline curve3D
			{ 
				get { return m_curve3D; }
				set	{ m_curve3D = value; }
			}
			public Ge2dPolyline curve2D
			{ 
				get { return m_curve2D; }
				set	{ m_curve2D = value; }
			}
			public override void writeTo(BinaryWriter writer)
			{
				// Layout: version 0, six indices, the 2D curve with no presence flag, then a flag
				// and the optional 3D curve.
				StObject.WriteVersionNumber(writer, 0); 
				StObject.Write7BitEncodedInt(writer, m_index);
				StObject.Write7BitEncodedInt(writer, m_oppositeNo);
				StObject.Write7BitEncodedInt(writer, m_vertexNo);
				StObject.Write7BitEncodedInt(writer, m_faceNo);
				StObject.Write7BitEncodedInt(writer, m_prevEdgeNo);
				StObject.Write7BitEncodedInt(writer, m_nextEdgeNo);
				m_curve2D.writeTo(writer);
				bool bNextOne = (m_curve3D != null);
				writer.Write(bNextOne);
				if (bNextOne)
				{
					m_curve3D.writeTo(writer);
				}
			}
			public override void readFrom(BinaryReader reader)
			{
				StObject.ReadVersionNumber(reader); 
				m_index = StObject.Read7BitEncodedInt(reader);
				m_oppositeNo = StObject.Read7BitEncodedInt(reader);
				m_vertexNo = StObject.Read7BitEncodedInt(reader);
				m_faceNo = StObject.Read7BitEncodedInt(reader);
				m_prevEdgeNo = StObject.Read7BitEncodedInt(reader);
				m_nextEdgeNo = StObject.Read7BitEncodedInt(reader);
				// A new 2D curve is always created and read, because writeTo stores it
				// unconditionally.
				m_curve2D = new Ge2dPolyline();
				m_curve2D.readFrom(reader);
				// Cleared before the flag is read so a record without a 3D curve leaves none
				// behind from an earlier state.
				m_curve3D = null;
				bool bNextOne = reader.ReadBoolean();
				if (bNextOne)
				{
					m_curve3D = new Ge3dPolyline();
					m_curve3D.readFrom(reader);
				}
			}
			public virtual void writeToSpeed(BinaryWriter writer)
			{
				// Block form of the same field order as writeTo, without a version number, written
				// through WriteToBlock.
				using (MemoryStream stream = new MemoryStream(96))
				{
					using (BinaryWriter write = new BinaryWriter(stream,StSystem.Encoding))
					{	
						StObject.Write7BitEncodedInt(write, m_index);
						StObject.Write7BitEncodedInt(write, m_oppositeNo);
						StObject.Write7BitEncodedInt(write, m_vertexNo);
						StObject.Write7BitEncodedInt(write, m_faceNo);
						StObject.Write7BitEncodedInt(write, m_prevEdgeNo);
						StObject.Write7BitEncodedInt(write, m_nextEdgeNo);
						m_curve2D.writeToSpeed(write);
						bool bNextOne = (m_curve3D != null);
						write.Write(bNextOne);
						if (bNextOne)
						{
							m_curve3D.writeToSpeed(write);
						}
						WriteToBlock(write, writer);
					  }
				}
			}
			/// <summary>
			/// Reads the length prefix and that many bytes, parses from a private reader, and keeps
			/// whatever was read before an early end of data.
			/// </summary>
			public virtual void readFromSpeed(BinaryReader reader, GbModel model)
			{
				MemoryStream s = null;
				int Bytes = StObject.Read7BitEncodedInt(reader);
				s = new MemoryStream(reader.ReadBytes(Bytes));
				using (s)
				{	
					using (BinaryReader read = new BinaryReader(s,StSystem.Encoding))
					{
						try
						{					
							m_index = StObject.Read7BitEncodedInt(read);
							m_oppositeNo = StObject.Read7BitEncodedInt(read);
							m_vertexNo = StObject.Read7BitEncodedInt(read);
							m_faceNo = StObject.Read7BitEncodedInt(read);
							m_prevEdgeNo = StObject.Read7BitEncodedInt(read);
							m_nextEdgeNo = StObject.Read7BitEncodedInt(read);
							m_curve2D = new Ge2dPolyline();
							m_curve2D.readFromSpeed(read, model);
							m_curve3D = null;
							bool bNextOne = read.ReadBoolean();
							if (bNextOne)
							{
								m_curve3D = new Ge3dPolyline();
								m_curve3D.readFromSpeed(read, model);
							}
						}
						catch (System.IO.EndOfStreamException)
						{
						}
					  }
				}
			}
		}
		/// <summary>
		/// A vertex of a shell: its index, the index of its first edge and its position.
		/// </summary>
		public class Vertex : StObject 
		{
			int m_index;
			int m_firstEdgeNo;
			Ge3dPoint m_point;
			public Ge3dSolid.Vertex Duplicate()
			{
				return (Ge3dSolid.Vertex)this.Clone();
			}
			public Ge3dSolid.Vertex clone()
			{
				return (Ge3dSolid.Vertex)this.MemberwiseClone();
			}
			public Vertex()
			{
				m_index = -1;
				m_firstEdgeNo = -1;
			}
			public int index 
			{ 
				get { return m_index; }
				set	{ m_index = value; }
			}
			public int firstEdgeNo
			{ 
				get { return m_firstEdgeNo; }
				set	{ m_firstEdgeNo = value; }
			}
			public Ge3dPoint point
			{ 
				get { return m_point; }
				set	{ m_point = value; }
			}
			public override void writeTo(BinaryWriter writer)
			{
				// Layout: version 0, index, first-edge index, then the point.
				StObject.WriteVersionNumber(writer, 0); 
				StObject.Write7BitEncodedInt(writer, m_index);
				StObject.Write7BitEncodedInt(writer, m_firstEdgeNo);
				m_point.writeTo(writer);
			}
			public override void readFrom(BinaryReader reader)
			{
				StObject.ReadVersionNumber(reader); 
				m_index = StObject.Read7BitEncodedInt(reader);
				m_firstEdgeNo = StObject.Read7BitEncodedInt(reader);
				m_point.readFrom(reader);
			}
			public virtual void writeToSpeed(BinaryWriter writer)
			{
				// Block form: the two indices and the point inside one length-prefixed block.
				using (MemoryStream stream = new MemoryStream(96))
				{
					using (BinaryWriter write = new BinaryWriter(stream,StSystem.Encoding))
					{	
						StObject.Write7BitEncodedInt(write, m_index);
						StObject.Write7BitEncodedInt(write, m_firstEdgeNo);
						m_point.writeToSpeed(write);
						WriteToBlock(write, writer);
					  }
				}
			}
			/// <summary>
			/// Consumes one length-prefixed block; an early end keeps the values read so far.
			/// </summary>
			public virtual void readFromSpeed(BinaryReader reader, GbModel model)
			{
				MemoryStream s = null;
				int Bytes = StObject.Read7BitEncodedInt(reader);
				s = new MemoryStream(reader.ReadBytes(Bytes));
				using (s)
				{	
					using (BinaryReader read = new BinaryReader(s,StSystem.Encoding))
					{
						try
						{					
							m_index = StObject.Read7BitEncodedInt(read);
							m_firstEdgeNo = StObject.Read7BitEncodedInt(read);
							m_point.readFromSpeed(read, model);
						}
						catch (System.IO.EndOfStreamException)
						{
						}
					  }
				}
			}
		}
		/// <summary>
		/// A shell: its index, parent and next-child links to other shells, a handle count (0 by
		/// default) and the vertex, edge and face lists, which stay null until assigned or read.
		/// </summary>
		public class Shell : StObject 
		{
			int m_index;
			int m_parentNo;
			int m_nextChildNo;
			int m_nHandles;
			List<Ge3dSolid.Vertex> m_vertices;
			List<Ge3dSolid.Edge> m_edges;
			List<Ge3dSolid.Face> m_faces;
			public Ge3dSolid.Shell Duplicate()
			{
				return (Ge3dSolid.Shell)this.Clone();
			}
			public Ge3dSolid.Shell clone()
			{
				return (Ge3dSolid.Shell)this.MemberwiseClone();
			}
			public Shell()
			{
				m_index = -1;
				m_parentNo = -1;
				m_nextChildNo = -1;
				m_nHandles = 0;
			}
			/// <summary>
			/// Clones every vertex, edge and face into new lists in the same order, so the integer
			/// cross-references stored in edges and faces still point at the right items in the
			/// copy; all three lists must be non-null.
			/// </summary>
			public override StObject postCopy() 
			{
				List<Ge3dSolid.Vertex> vtx = new List<Ge3dSolid.Vertex>(m_vertices.Count);
				Ge3dSolid.Vertex v_item;
				foreach( Ge3dSolid.Vertex v in m_vertices )
				{
					v_item = (Ge3dSolid.Vertex)v.Clone();
					vtx.Add(v_item);
				}
				
				List<Ge3dSolid.Edge> edg = new  List<Ge3dSolid.Edge>(m_edges.Count);
				Ge3dSolid.Edge e_item;
				foreach( Ge3dSolid.Edge e in this.m_edges)
				{
					e_item = (Ge3dSolid.Edge)e.Clone();
					edg.Add(e_item);
				}  
					
				List<Ge3dSolid.Face> fcs = new  List<Ge3dSolid.Face>(m_faces.Count);
				Ge3dSolid.Face f_item;
				foreach( Ge3dSolid.Face f in this.m_faces)
				{
					f_item = (Ge3dSolid.Face)f.Clone();
					fcs.Add(f_item);
				}

					
				m_vertices = vtx;
				m_edges =edg;
				m_faces = fcs;

				return this;
			}
			public int index 
			{ 
				get { return m_index; }
				set	{ m_index = value; }
			}
			public int parentNo 
			{ 
				get { return m_parentNo; }
				set	{ m_parentNo = value; }
			}
			public int nextChildNo 
			{ 
				get { return m_nextChildNo; }
				set	{ m_nextChildNo = value; }
			}
			public int nHandles
			{ 
				get { return m_nHandles; }
				set	{ m_nHandles = value; }
			}
			public List<Ge3dSolid.Vertex> vertices
			{ 
				get { return m_vertices; }
				set	{ m_vertices = value; }
			}
			public List<Ge3dSolid.Edge> edges
			{ 
				get { return m_edges; }
				set	{ m_edges = value; }
			}
			public List<Ge3dSolid.Face> faces
			{ 
				get { return m_faces; }
				set	{ m_faces = value; }
			}
			public override void writeTo(BinaryWriter writer)
			{
				// Layout: version 0, index, parentNo, nextChildNo, nHandles, then a count and the
				// vertices, a count and the edges, a count and the faces; the counts are taken
				// before writing, in a different order from the one they are written in.
				StObject.WriteVersionNumber(writer, 0);
				int nVertices = m_vertices.Count;
				int nFaces = m_faces.Count;
				int nEdges = m_edges.Count;
				StObject.Write7BitEncodedInt(writer, m_index);
				StObject.Write7BitEncodedInt(writer, m_parentNo);
				StObject.Write7BitEncodedInt(writer, m_nextChildNo);
				StObject.Write7BitEncodedInt(writer, m_nHandles);
				StObject.Write7BitEncodedInt(writer, nVertices);
				foreach( Ge3dSolid.Vertex v in m_vertices )
				{
					v.writeTo(writer);
				}
				StObject.Write7BitEncodedInt(writer, nEdges);
				foreach(Ge3dSolid.Edge e in m_edges)
				{
					e.writeTo(writer);
				}
				StObject.Write7BitEncodedInt(writer, nFaces);
				foreach(Ge3dSolid.Face f in m_faces)
				{
					f.writeTo(writer);
				}
			}
			public override void readFrom(BinaryReader reader)
			{
				StObject.ReadVersionNumber(reader); 
				m_index = StObject.Read7BitEncodedInt(reader);
				m_parentNo = StObject.Read7BitEncodedInt(reader);
				m_nextChildNo = StObject.Read7BitEncodedInt(reader);
				m_nHandles = StObject.Read7BitEncodedInt(reader);
				int i, nVertices, nEdges, nFaces;
				nVertices = StObject.Read7BitEncodedInt(reader);
				// Each list is rebuilt from scratch and filled in stream order, so positions match
				// the indices stored in edges and faces when they were written.
				m_vertices = new List<Ge3dSolid.Vertex>();
				for (i = 0; i < nVertices; i++)
				{
					Ge3dSolid.Vertex vertex = new Ge3dSolid.Vertex();
					vertex.readFrom(reader);
					m_vertices.Add(vertex);
				}
				nEdges = StObject.Read7BitEncodedInt(reader);
				m_edges = new List<Ge3dSolid.Edge>();
				for (i = 0; i < nEdges; i++)
				{
					Ge3dSolid.Edge edge = new Ge3dSolid.Edge();
					edge.readFrom(reader);
					m_edges.Add(edge);
				}
				nFaces = StObject.Read7BitEncodedInt(reader);
				m_faces = new List<Ge3dSolid.Face>();
				for (i = 0; i < nFaces; i++)
				{
					Ge3dSolid.Face face = new Ge3dSolid.Face();
					face.readFrom(reader);
					m_faces.Add(face);
				}
			}
			public virtual void writeToSpeed(BinaryWriter writer)
			{
				// Block form of the same sequence; each nested vertex, edge and face writes its
				// own block inside this one.
				using (MemoryStream stream = new MemoryStream(96))
				{
					using (BinaryWriter write = new BinaryWriter(stream,StSystem.Encoding))
					{	
						int nFaces, nVertices, nEdges;
						nEdges = m_edges.Count;
						nVertices = m_vertices.Count;
						nFaces = m_faces.Count;
						StObject.Write7BitEncodedInt(write, m_index);
						StObject.Write7BitEncodedInt(write, m_parentNo);
						StObject.Write7BitEncodedInt(write, m_nextChildNo);
						StObject.Write7BitEncodedInt(write, m_nHandles);
						StObject.Write7BitEncodedInt(write, nVertices);
						foreach( Ge3dSolid.Vertex v in m_vertices )
						{
							v.writeToSpeed(write);
						}
						StObject.Write7BitEncodedInt(write, nEdges);
						foreach(Ge3dSolid.Edge e in m_edges)
						{
							e.writeToSpeed(write);
						}
						StObject.Write7BitEncodedInt(write, nFaces);
						foreach(Ge3dSolid.Face f in m_faces)
						{
							f.writeToSpeed(write);
						}
						WriteToBlock(write, writer);
					  }
				}
			}
			/// <summary>
			/// Reads one length-prefixed block; an early end keeps whatever lists were already
			/// filled, possibly shorter than their stored counts.
			/// </summary>
			public virtual void readFromSpeed(BinaryReader reader, GbModel model)
			{
				MemoryStream s = null;
				int Bytes = StObject.Read7BitEncodedInt(reader);
				s = new MemoryStream(reader.ReadBytes(Bytes));
				using (s)
				{	
					using (BinaryReader read = new BinaryReader(s,StSystem.Encoding))
					{
						try
						{					
							m_index = StObject.Read7BitEncodedInt(read);
							m_parentNo = StObject.Read7BitEncodedInt(read);
							m_nextChildNo = StObject.Read7BitEncodedInt(read);
							m_nHandles = StObject.Read7BitEncodedInt(read);
							int i, nVertices, nEdges, nFaces;
							nVertices = StObject.Read7BitEncodedInt(read);
							m_vertices = new List<Ge3dSolid.Vertex>();
							i = 0;
							while (i < nVertices)
							{
									Ge3dSolid.Vertex vtx = new Ge3dSolid.Vertex();
									vtx.readFromSpeed(read, model);
									m_vertices.Add(vtx);
									i = i+1;
							}
							nEdges = StObject.Read7BitEncodedInt(read);
							m_edges = new List<Ge3dSolid.Edge>();
							i = 0;
							while (i < nEdges)
							{	
									Ge3dSolid.Edge edge = new Ge3dSolid.Edge();
									edge.readFromSpeed(read, model);
									m_edges.Add(edge);
									i = i+1;
							}
							nFaces = StObject.Read7BitEncodedInt(read);
							m_faces = new List<Ge3dSolid.Face>();
							i = 0;
							while (i < nFaces)
							{ 
									Ge3dSolid.Face face = new Ge3dSolid.Face();
									face.readFromSpeed(read, model);
									m_faces.Add(face);
									i = i+1;
							}
						}
						catch (System.IO.EndOfStreamException)
						{
						}
					  }
				}
			}
		}
		
		/// <summary>
		/// Recursively gathers curves from a model object: curve geometry is added as is, other
		/// geometry is exploded through IGe3dEntity with a null result ignored, and composites are
		/// walked depth-first, skipping children that are neither geometry nor composite. Curves
		/// are added by reference, not copied.
		/// </summary>
		static void CollectExplodes(GbObject gbObj, List<Ge3dCurve> curves)
		{
			if( gbObj.isGeometry() )
			{
				GeGeometry geo = ((GbGeometry)gbObj).geometry;
				if (geo.isCurve())
				{
					curves.Add((Ge3dCurve)geo);
				}
				else
				{
					List<Ge3dCurve> curv = ((IGe3dEntity)geo).explode();
					if (null != curv)
					{
						curves.AddRange(curv);
					}
				}
			}
			else if (gbObj.isComposite())
			{
        foreach(GbObject item in (GbComposite)gbObj)
        {
          if( item.isGeometry() || item.isComposite() )
          {
            CollectExplodes(item, curves);
          }
        }
			}
		} 

		/// <summary>
		/// smooth and smoothAngle control normal smoothing in asIndexedFaceSet; m_shells stays null
		/// until a constructor fills it or it is assigned or read.
		/// </summary>
		bool m_smooth;
		double m_smoothAngle;
		List<Shell> m_shells;

		// copy members
		public Ge3dSolid Duplicate()
		{
			// Uses StObject.Clone; clone() below is only a shallow member copy and leaves m_shells
			// shared with the source solid.
			return (Ge3dSolid)this.Clone();
		}
		public Ge3dSolid clone()
		{
			return (Ge3dSolid)this.MemberwiseClone();
		}
		public bool smooth
		{ 
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_smooth; }
			[param: MarshalAs(UnmanagedType.U1)]
			set	{ m_smooth = value; }
		}
		public double smoothAngle
		{ 
			get { return m_smoothAngle; }
			set	{ m_smoothAngle = value; }
		}
		public List<Ge3dSolid.Shell> shells
		{ 
			get { return m_shells; }
			set	{ m_shells = value; }
		}
		void adjustShapeTo(){}
		/// <summary>
		/// Gives the copy its own list of shell clones in the same order; requires m_shells to be
		/// non-null.
		/// </summary>
		public override StObject postCopy() 
		{ 
			List<Ge3dSolid.Shell> shlls = new List<Ge3dSolid.Shell>(m_shells.Count);

			Ge3dSolid.Shell shl;
			foreach( Ge3dSolid.Shell shll in this.m_shells )
			{   
				shl = (Ge3dSolid.Shell)shll.Clone();
				shlls.Add(shl);
			}
			m_shells = shlls;
			return this;
		}
		/// <summary>
		/// Applies the matrix to every vertex point, every edge's 3D curve and every face's
		/// boundary polyline and matrix; 2D edge curves are left unchanged.
		/// </summary>
		public override void transformBy(Ge3dMatrix m)
		{
			adjustShapeTo();
			foreach( Ge3dSolid.Shell sh in this.m_shells )
			{
				foreach( Ge3dSolid.Vertex v in sh.vertices )
				{
					// The point is read into a local, transformed and assigned back through the
					// property so the vertex holds the transformed value.
					Ge3dPoint p = v.point;
					p.transformBy(m);
					v.point = p;
				}
				foreach( Ge3dSolid.Edge e in sh.edges )
				{
					if (null != e.curve3D)
					{
						e.curve3D.transformBy(m);
					}
				}
				foreach( Ge3dSolid.Face f in sh.faces )
				{
					if (null != f.surface)
					{
						f.surface.transformBy(m);
					}
					if (null != f.matrix )
					{
						f.matrix.transformBy(m);
						// Whatever length the transform gives the u, v and w axes of the face
						// matrix, they are reset to unit length here.
						f.matrix.u.normalize();
						f.matrix.v.normalize();
						f.matrix.w.normalize();
					}
				}
			}
			adjustShapeTo();
		}
		/// <summary>
		/// Same sequence as the 3D overload, driven by a 2D matrix.
		/// </summary>
		public override void transformBy(Ge2dMatrix m)
		{
			adjustShapeTo();
			foreach( Ge3dSolid.Shell sh in this.m_shells )
			{
				foreach( Ge3dSolid.Vertex v in sh.vertices )
				{
					Ge3dPoint p = v.point;
					p.transformBy(m);
					v.point = p;
				}
				foreach( Ge3dSolid.Edge e in sh.edges )
				{
					if (null != e.curve3D)
					{
						e.curve3D.transformBy(m);
					}
				}
				foreach( Ge3dSolid.Face f in sh.faces )
				{
					if (null != f.surface)
					{
						f.surface.transformBy(m);
					}
					if (null != f.matrix )
					{
						f.matrix.transformBy(m);
						f.matrix.u.normalize();
						f.matrix.v.normalize();
						f.matrix.w.normalize();
					}
				}
			}
			adjustShapeTo();
		}
		/// <summary>
		/// Fills this solid from the native solid through fromEllanoBrepsSolid; it does not dispose
		/// the argument, and every caller in this file disposes the native solid right after
		/// construction.
		/// </summary>
		public Ge3dSolid(EllanoBrepsSolid solid)
		{
			m_smooth = false;
			m_smoothAngle = 0.0;
			fromEllanoBrepsSolid(solid);
		}
		/// <summary>
		/// Leaves m_shells null, so shells must be assigned or read before any method that walks
		/// them.
		/// </summary>
		public Ge3dSolid()
		{
			m_smooth = false;
			m_smoothAngle = 0.0;
		}
		/// <summary>
		/// Called from Dispose(true); only suppresses finalization.
		/// </summary>
		void Destruct()
		{
			GC.SuppressFinalize(this);
		}
		public override GeometryType geometryType 
		{ 
			get { return GeometryType.GhlSolid; } 
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool is3d()
		{
			return true;
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool isTopology()
		{
			return true;
		}

		/// <summary>
		/// Both global locks are held for the whole expansion. The buffer is initialized only when
		/// startIndex is 0, otherwise points are appended after what it holds. Every face with a
		/// surface is expanded, including faces with a parent.
		/// </summary>
		public override void expand(GbGraphicsWork buffer, int startIndex, double tol)
		{
			using (Lock smgt = new Lock(StObject.GlobalLocker))
			{
				using (Lock lsmgt = new Lock(StObject.GlobalLocker2))
				{
					if (startIndex == 0) buffer.initialize();
					foreach( Ge3dSolid.Shell sh in this.m_shells )
					{
						foreach( Ge3dSolid.Face f in sh.faces )
						{
							if (null != f.surface)
							{
								f.surface.expand(buffer, startIndex, tol);
							}
							// The next face starts where the buffer now ends; for example, if the
							// first face leaves 5 points in the buffer, the second face is
							// expanded starting at index 5.
							startIndex = buffer.count;
						}
					}
				}
			}
		}

		/// <summary>
		/// Grows the given box with the boundary polylines of faces whose parentNo is -1; the box
		/// is not reset here, so the caller decides its starting state.
		/// </summary>
		public virtual void boundingBox(Ge3dBox box, GbProjection projection)
		{	
			foreach( Ge3dSolid.Shell sh in this.m_shells )
			{
				foreach( Ge3dSolid.Face f in sh.faces )
				{
					if ((null != f.surface) && (-1 == f.parentNo))
					{
						f.surface.boundingBox(box, projection);
					}
				}
			}
		}

		/// <summary>
		/// 2D form of the same rule: only faces with a surface and no parent widen the box.
		/// </summary>
		public virtual void boundingBox(Ge2dBox box)
		{
			foreach( Ge3dSolid.Shell sh in this.m_shells )
			{
				foreach( Ge3dSolid.Face f in sh.faces )
				{
					if ((null != f.surface) && (-1 == f.parentNo))
					{
						f.surface.boundingBox(box);
					}
				}
			}
		}
		/// <summary>
		/// Treats each point array as one face, merges points within 1e-6 into a shared vertex list
		/// with per-face index arrays, turns each face into a closed polyline surface and has the
		/// Ellano library build a solid. Returns null when compression fails, any face cannot
		/// become a curve-bounded surface, createSolid fails, or the result has no shells; the
		/// tolerance is restored before each of these returns.
		/// </summary>
		public static Ge3dSolid FromTriangles(List<Ge3dPoint[]> tris)
		{
			Ge3dSolid result = null;
			Ge3dPoint[] commonVertices = null;
			List<int[]> connectivity = null;
			double oldTol = Tolerance2.Tol;
			Tolerance2.Tol = 1e-6;
			int nFaces = tris.Count;
			Ge3dFaceCompressor fc = new Ge3dFaceCompressor(nFaces);
			foreach(Ge3dPoint[] v in tris)
			{
				fc.addFace(v);
			}

			bool ok = fc.compress(out commonVertices, out connectivity, 1e-6);
			if (!ok)
			{
				Tolerance2.Tol = oldTol;
				return null;
			}

			// make ER-representation
			EllanoBrepsSolidER er = new EllanoBrepsSolidER();
			int nVertices = commonVertices.Length;
			// One entry per face corner, so 12 triangles give 36, the edge count passed to
			// addShell.
			int nEdges = 0; foreach(int[] v in connectivity) nEdges += v.Length;
			EllanoBrepsSolidER.Shell shell = er.addShell(null, nVertices, nEdges, nFaces);
			// add vertices
			int i;
			// Vertices are added in compressor order so the face index arrays address them
			// directly.
			for(i=0; i<commonVertices.Length; ++i)
				shell.addVertex((Ellano3dPoint)commonVertices[i]);
			// add faces
			int n;
			for(n=0; n<nFaces; ++n)
			{
				int[] indices = connectivity[n];
				int nPoints = indices.Length;
				Ge3dPoint[] points = new Ge3dPoint[nPoints];
				for(i=0;i<nPoints;++i) points[i] = commonVertices[indices[i]];
				// The face polygon is closed over its merged vertices before becoming a bounded
				// surface.
				Ellano3dCurveBoundedSurface cbs = new Ge3dPolyline(points, true).asEllanoSurface() as Ellano3dCurveBoundedSurface;
				if (null==cbs) { Tolerance2.Tol = oldTol; return null; }
				shell.addFace(cbs, indices, null);
			}

			// Create BREP-solid from the ER-representation
			EllanoBrepsSolid solid = er.createSolid();
			Tolerance2.Tol = oldTol;
			if (null == solid) return null;

			// The native solid is copied into managed shells and then disposed; the result no
			// longer depends on it.
			result = new Ge3dSolid(solid);
			solid.Dispose();
			if (null == result.shells || 1> result.shells.Count) return null;
			return result;
		}
		/// <summary>
		/// Triangulates each curve's bounded surface at 1e-6, merges all triangle points through
		/// the compressor and builds the solid with Ge3dMakeSolid. Polylines are normalized in
		/// place, so the caller's curve objects change. Curves without a curve-bounded surface or
		/// without triangles add nothing. Tolerance2.Tol is not touched here.
		/// </summary>
		public static Ge3dSolid FromCurves(List<Ge3dCurve> curves)
		{
			Ge3dFaceCompressor fc = new Ge3dFaceCompressor(curves.Count);
			foreach(Ge3dCurve curve in curves)
			{
				if (curve.isPolyline())
				{
					((Ge3dPolyline)curve).normalize();
				}
				Ellano3dCurveBoundedSurface surface = curve.asEllanoSurface() as Ellano3dCurveBoundedSurface;
				if(null!=surface)
				{
					List<List<Ellano3dPoint>> triangles = surface.asArrayOfTriangles(1e-6, 1e-6);
					if (null != triangles)
					{
						foreach(List<Ellano3dPoint> tri in triangles)
						{
							List<Ge3dPoint> pnts = new List<Ge3dPoint>(tri.Count);
							foreach(Ellano3dPoint t in tri)
							{
								Ge3dPoint k = new Ge3dPoint(t.x, t.y, t.z);
								pnts.Add(k);
							}
							fc.addFace(pnts.ToArray());
						}
					}
				}
			}
			Ge3dPoint[] commonVertices = null;
			List<int[]> connectivity = null;
			bool ok = fc.compress(out commonVertices, out connectivity, 1e-6);
			if (!ok) return null;
			int nFaces = connectivity.Count;
			// The second size is three per face, matching the triangulated input; 8 triangles give
			// 24.
			Ge3dMakeSolid maker = new Ge3dMakeSolid(nFaces, nFaces * 3);
			int i;
			for (i = 0; i < commonVertices.Length; i++)
			{
				// Vertices are added in compressor order so each face's index array refers to them
				// by position.
				maker.addVertex(commonVertices[i], false);
			}
			int j;
			for (j = 0; j < nFaces; j++)
			{
				maker.addFace(connectivity[j]);
			}
			return maker.createSolid();
		}
		/// <summary>
		/// Explodes the sweep into curves and builds from those.
		/// </summary>
		public static Ge3dSolid FromSweep(Ge3dSweep sweep)
		{
			return Ge3dSolid.FromCurves(sweep.explode());
		}
		public static Ge3dSolid FromIndexedFaceSet(Ge3dIndexedFaceSet faceSet)
		{
			return Ge3dSolid.FromCurves(faceSet.explode());
		}
		/// <summary>
		/// Objects already reporting topology are cloned and cast to Ge3dSolid; anything else is
		/// exploded into curves, and null is returned when no curve is found.
		/// </summary>
		public static Ge3dSolid FromGbObject(GbObject o)
		{
			if (o.isTopology())
			{
				return (Ge3dSolid)((GbGeometry)o).geometry.Clone();
			}
			List<Ge3dCurve> curves = new List<Ge3dCurve>(100);
			CollectExplodes(o, curves);
			if (0 < curves.Count)
				return Ge3dSolid.FromCurves( curves);
			else
				return null;
		}

		/// <summary>
		/// Keeps each curve as a polygon face with holes instead of triangulating it. Each curve is
		/// made a polyline, normalized and turned into a surface in its own local frame; when that
		/// works, the curve and surface are kept in two parallel lists and the outer boundary and
		/// then each hole are added to the compressor in that order.
		/// </summary>
		public static Ge3dSolid FromBrepsCurves(List<Ge3dCurve> curves)
		{
			double oldTol = Tolerance2.Tol;
			Tolerance2.Tol = 1e-6;
			int i;
			Ge3dFaceCompressor fc = new Ge3dFaceCompressor(curves.Count);
			List<Ellano3dCurveBoundedSurface> surfaces = new List <Ellano3dCurveBoundedSurface>(curves.Count);
			List<Ge3dCurve> addToAddTopology = new List <Ge3dCurve>(curves.Count);
			foreach( Ge3dCurve curve in curves )
			{
				Ge3dPolyline plc = curve.asPolyline();
				plc.normalize();
				Ge3dMatrix lwm = plc.localToWorldMatrix();
				Ellano3dCurveBoundedSurface surface = plc.asEllanoSurface(lwm) as Ellano3dCurveBoundedSurface;
				if( null != surface )
				{	
					addToAddTopology.Add(curve);
					surfaces.Add(surface);
					fc.addFace(plc.points);
					if (plc.hasHole())
					{
						for( i=0; i<plc.holes.Count; ++i)
						{
							Ge3dPolyline hole = plc.holes[i];
							fc.addFace(hole.points);
						}
					}
				}
			}
			Ge3dPoint[] commonVertices = null;
			List<int[]> connectivity = null;
			bool compressed;
			compressed = fc.compress(out commonVertices, out connectivity, 1e-6);
			if (!compressed)
			{
				Tolerance2.Tol = oldTol;
				return null;
			}

			// make ER-representation
			EllanoBrepsSolidER er = new EllanoBrepsSolidER();
			int nFaces = connectivity.Count;
			int nVertices = commonVertices.Length;
			int nEdges = 0; foreach(int[] v in connectivity) nEdges += v.Length;
			EllanoBrepsSolidER.Shell shell = er.addShell(null, nVertices, nEdges, nFaces);
			// add vertices
			int j;
			for (j=0; j<commonVertices.Length; j++)
				shell.addVertex((Ellano3dPoint)commonVertices[j]);
			// add faces
			int ii;
			int k;
			ii=0;
			// i walks connectivity in the order faces went into the compressor. Example: curve A
			// with two holes, then curve B without: connectivity is [A, A hole 0, A hole 1, B]; A
			// is added at i=0, its holes at 1 and 2, and the step at the end of the loop moves i
			// to 3 for B.
			i  =0;	// index of array of indices
			foreach( Ge3dCurve cur in addToAddTopology )
			{
				// ii indexes the surfaces list, which got an entry each time a curve was kept, so
				// it stays aligned with addToAddTopology.
				Ellano3dCurveBoundedSurface surf = surfaces[ii];
				if (null != surf)
				{
					int[] arOne = connectivity[i];
					EllanoBrepsSolidER.Face f = shell.addFace(surf, arOne, null);
					if (cur.isPolyline())
					{
						Ge3dPolyline plc = cur.asPolyline();
						if (plc.hasHole())
						{
							for( k=0; k<plc.holes.Count; ++k)
							{
								i = i + 1; 
								arOne = connectivity[i];
								// Each hole is added as a face on the same surface with the outer
								// face f as its parent.
								shell.addFace(surf, arOne, f);
							}
						}
					}
				}
				ii = ii + 1; 
				i = i + 1; 
			}
			
			// Create BREP-solid from the ER-representation
			EllanoBrepsSolid solid = er.createSolid();
			// Restored before the null check so both the failure and the success path leave the
			// global tolerance as it was.
			Tolerance2.Tol = oldTol;
			if (null == solid) return null;

			Ge3dSolid result = new Ge3dSolid(solid);
			solid.Dispose();
			// Unlike FromTriangles, a result with an empty shell list is still returned; only a
			// null list gives null.
			if (null == result.shells) return null;
			return result;

		}
		/// <summary>
		/// Explodes the sweep and builds through the polygon-with-holes path.
		/// </summary>
		public static Ge3dSolid FromBrepsSweep(Ge3dSweep sweep)
		{
			return Ge3dSolid.FromBrepsCurves(sweep.explode());
		}
		/// <summary>
		/// Builds each face's point list from the set's own indices and merges them again through
		/// the compressor, so duplicate points become one vertex. Each face then becomes a closed
		/// polyline surface in its local frame. Faces that cannot become a curve-bounded surface
		/// are skipped, though the counts passed to addShell still include them. Returns null when
		/// the set has no index list, compression fails or createSolid fails.
		/// </summary>
		public static Ge3dSolid FromBrepsIndexedFaceSet(Ge3dIndexedFaceSet faceSet)
		{
			List<int[]> connectivity = null;
			Ge3dPoint[] commonVertices = null;
			List<int[]> ar_indexPoints = null;
			// Holds the set's own points only until compress replaces it with the merged vertex
			// list.
			commonVertices = faceSet.points;
			ar_indexPoints = faceSet.indexPoints;
			if (null == ar_indexPoints) return null;

			double oldTol = Tolerance2.Tol;
			Tolerance2.Tol = 1e-6;
			int nFaces = ar_indexPoints.Count;
			Ge3dFaceCompressor fc = new Ge3dFaceCompressor(nFaces);
			for (int i = 0; i < ar_indexPoints.Count; i++)
			{
				int[] ar = ar_indexPoints[i];
				int nPoints = ar.Length;
				Ge3dPoint[] points = new Ge3dPoint[nPoints];
				for (int j = 0; j < nPoints; j++)
					points[j] = commonVertices[ar[j]];
				fc.addFace(points);
			}

			bool ok;
			ok = fc.compress(out commonVertices, out connectivity, 1e-6);
			if (!ok)
			{
				Tolerance2.Tol = oldTol;
				return null;
			}
			// make ER-representation
			EllanoBrepsSolidER er = new EllanoBrepsSolidER();
			// nFaces is re-read from the compressor output, which is what the ER shell is sized
			// from.
			nFaces = connectivity.Count;
			int nVertices = commonVertices.Length;
			int nEdges = 0; foreach(int[] v in connectivity) nEdges += v.Length;
			EllanoBrepsSolidER.Shell shell = er.addShell(null, nVertices, nEdges, nFaces);

			// add vertices
			for (int j = 0; j < commonVertices.Length; j++)
				shell.addVertex((Ellano3dPoint)commonVertices[j]);

			int nItems = connectivity.Count;

			for (int i = 0; i < nItems; i++)
			{
				int[] ar = connectivity[i];
				int nPoints = ar.Length;

				Ge3dPoint[] points = new Ge3dPoint[nPoints];
				for (int j = 0; j < ar.Length; j++)
					points[j] = commonVertices[ar[j]];

				Ge3dPolyline polyline = new Ge3dPolyline(points, true);
				Ge3dMatrix lwm = polyline.localToWorldMatrix();
				Ellano3dCurveBoundedSurface surface;
				surface = polyline.asEllanoSurface(lwm) as Ellano3dCurveBoundedSurface;
				if (null != surface)
				{
					shell.addFace(surface, ar, null);
				}
			}

			// Create BREP-solid from the ER-representation
			EllanoBrepsSolid solid = er.createSolid();
			Tolerance2.Tol = oldTol;
			if (null == solid) return null;

			Ge3dSolid result = new Ge3dSolid(solid);
			solid.Dispose();
			if (null == result.shells) return null;
			return result;
		}
		/// <summary>
		/// Topology objects are cloned, indexed face sets go straight to their dedicated builder,
		/// and everything else is exploded into curves; null when no curve is found.
		/// </summary>
		public static Ge3dSolid FromBrepsGbObject(GbObject o)
		{
			if (o.isTopology())
			{
				return (Ge3dSolid)((GbGeometry)o).geometry.Clone();
			}

			if (o.isIndexedFaceSet())
			{
				return Ge3dSolid.FromBrepsIndexedFaceSet((Ge3dIndexedFaceSet)((GbGeometry)o).geometry);
			}

			List<Ge3dCurve> curves = new List<Ge3dCurve>(100);
			CollectExplodes(o, curves);
			if (0 < curves.Count)
				return Ge3dSolid.FromBrepsCurves(curves);
      else
				return null;
		}

		/// <summary>
		/// Same triangulate-and-merge steps as FromCurves, including normalizing polylines in
		/// place, but returns the maker's dump group instead of a solid; null when compression
		/// fails.
		/// </summary>
		public static GbGroup DumpCurves(List<Ge3dCurve> curves)
		{
			Ge3dPoint[] comVert = null;
			List<int[]> connectivity = null;
			Ge3dFaceCompressor fc = new Ge3dFaceCompressor(curves.Count);
			foreach(Ge3dCurve curve in curves)
			{
				if (curve.isPolyline())
				{
					((Ge3dPolyline)curve).normalize();
				}
				Ellano3dCurveBoundedSurface surface = curve.asEllanoSurface() as Ellano3dCurveBoundedSurface;
				if(null!=surface)
				{
					List<List<Ellano3dPoint>> triangles = surface.asArrayOfTriangles(1e-6, 1e-6);
					if (null != triangles)
					{
						foreach(List<Ellano3dPoint> tria_item in triangles)
						{
							List<Ge3dPoint> pnts = new List<Ge3dPoint>(tria_item.Count);
							foreach(Ellano3dPoint tri in tria_item)
							{
								Ge3dPoint k = new Ge3dPoint(tri.x, tri.y, tri.z);
								pnts.Add(k);
							}
							fc.addFace(pnts.ToArray());
						}
					}
				}
			}
			comVert = null;
			connectivity = null;
			if (!fc.compress(out comVert, out connectivity, 1e-6))
				return null;
			int nFaces = connectivity.Count;
			Ge3dMakeSolid maker = new Ge3dMakeSolid(nFaces, nFaces * 3);
			int j;
			for (j = 0; j < comVert.Length; j++)
			{
				maker.addVertex(comVert[j], false);
			}
			int i;
			for (i = 0; i < nFaces; i++)
			{
				maker.addFace(connectivity[i]);
			}
			return maker.dumpSolid();
		}

		/// <summary>
		/// Has no topology shortcut, so a solid passed in is exploded into its top-level face
		/// curves like any other object.
		/// </summary>
		public static GbGroup DumpGbObject(GbObject o)
		{			
			List<Ge3dCurve> curv = new List<Ge3dCurve>(100);
			CollectExplodes(o, curv);
			if (0 < curv.Count)
				return DumpCurves(curv);
      else
				return null;
		}

		/// <summary>
		/// Builds the box in the native library, copies it into managed shells and disposes the
		/// native solid.
		/// </summary>
		public static Ge3dSolid MakeBox(Ge3dPoint minPoint, Ge3dPoint maxPoint)
		{
			EllanoBrepsSolid temp = EllanoBrepsSolid.MakeBox((Ellano3dPoint)minPoint, (Ellano3dPoint)maxPoint);
			Ge3dSolid result = new Ge3dSolid();
			result.fromEllanoBrepsSolid(temp);
			if (null != temp) temp.Dispose();
			return result;
		}
		/// <summary>
		/// Builds a fresh native solid from the current shells on each call and disposes it after
		/// reading the volume, so later edits to shells are reflected.
		/// </summary>
		public double getVolume()
		{
			EllanoBrepsSolid temp = createEllanoBrepsSolid();
			double result = temp.getVolume();
			if (null != temp) temp.Dispose();
			return result;
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public bool dump()
		{
			// Same convert, call, dispose pattern as getVolume.
			EllanoBrepsSolid temp = createEllanoBrepsSolid();
			bool result = temp.dump();
			if (null != temp) temp.Dispose();
			return result;
		}
		/// <summary>
		/// Both solids are converted to native form and both are disposed after the call; a native
		/// result is converted and disposed too, and null comes back when the library returns none.
		/// </summary>
		public Ge3dSolid rejoin(Ge3dSolid solid)
		{
			EllanoBrepsSolid temp;
			EllanoBrepsSolid other;
			EllanoBrepsSolid self = createEllanoBrepsSolid();
			other = solid.createEllanoBrepsSolid();
			temp = self.rejoin(other);
			if (null != self) self.Dispose();
			if (null != other) other.Dispose();
			Ge3dSolid result = null;
			if (null != temp)
			{
				result = new Ge3dSolid(temp);
				temp.Dispose();
			}
			return result;
		}
		/// <summary>
		/// Converts the surface and this solid, slices natively, and turns each piece into a new
		/// solid, disposing each native piece after conversion; null when the library returns no
		/// pieces.
		/// </summary>
		public List<Ge3dSolid> slice(Ge3dSurface surface)
		{
			EllanoSurface temp = surface.asEllanoSurface();
			EllanoBrepsSolid self = createEllanoBrepsSolid();
			List<EllanoBrepsSolid> pieces = self.slice(temp);
			if (null!=pieces)
			{
				int nItems; int i;
				nItems = pieces.Count;
				List<Ge3dSolid> result = new List<Ge3dSolid>(nItems);
				for (i=0; i<nItems; i++)
				{
					result.Add(new Ge3dSolid(pieces[i]));
					IDisposable piece = pieces[i] ;
					if (null != piece) piece.Dispose();
				}
				return result;
			}
			else
			{
				if (null != self) self.Dispose();
			}

			return null;
		}
		/// <summary>
		/// Returns a list because the difference can consist of several separate pieces. Both
		/// native inputs are disposed before the pieces are converted, and each native piece is
		/// disposed once its managed copy exists; null when the library returns none.
		/// </summary>
		public List<Ge3dSolid> setOpDifference(Ge3dSolid solid)
		{
			EllanoBrepsSolid temp = createEllanoBrepsSolid();
			EllanoBrepsSolid other = solid.createEllanoBrepsSolid();
			List<EllanoBrepsSolid> pieces  = temp.setOpDifference(other);
			if (null != temp) temp.Dispose();
			if (null != other) other.Dispose();
			if (null != pieces)
			{
				int nItems = pieces.Count;
				List<Ge3dSolid> result = new List<Ge3dSolid>(nItems);
				int i;
				for (i=0; i<nItems; i++)
				{
					result.Add(new Ge3dSolid(pieces[i]));
					IDisposable tt_item = pieces[i] ;
					if (null != tt_item) tt_item.Dispose();
				}
				return result;
			}
			return null;
		}
		/// <summary>
		/// Same pattern as setOpDifference, for the intersection.
		/// </summary>
		public List<Ge3dSolid> setOpIntersection(Ge3dSolid solid)
		{
			EllanoBrepsSolid temp = createEllanoBrepsSolid();
			EllanoBrepsSolid other = solid.createEllanoBrepsSolid();
			List<EllanoBrepsSolid> pieces  = temp.setOpIntersection(other);
			if (null != temp) temp.Dispose();
			if (null != other) other.Dispose();
			if (null != pieces)
			{
				int nItems = pieces.Count;
				List<Ge3dSolid> result = new List<Ge3dSolid>(nItems);
				int i;
				for (i=0; i<nItems; i++)
				{
					result.Add(new Ge3dSolid(pieces[i]));
					IDisposable tt_item = pieces[i] ;
					if (null != tt_item) tt_item.Dispose();
				}
				return result;
			}
			return null;
		}
		/// <summary>
		/// Same pattern as setOpDifference, for the union.
		/// </summary>
		public List<Ge3dSolid> setOpUnion(Ge3dSolid solid)
		{
			EllanoBrepsSolid temp = createEllanoBrepsSolid();
			EllanoBrepsSolid other = solid.createEllanoBrepsSolid();
			List<EllanoBrepsSolid> pieces  = temp.setOpUnion(other);
			if (null != temp) temp.Dispose();
			if (null != other) other.Dispose();
			if (null != pieces)
			{
				int nItems = pieces.Count;
				List<Ge3dSolid> result = new List<Ge3dSolid>(nItems);
				int i;
				for (i=0; i<nItems; i++)
				{
					result.Add(new Ge3dSolid(pieces[i]));
					IDisposable tt_item = pieces[i];
					if (null != tt_item) tt_item.Dispose();
				}
				return result;
			}
			return null;
		}
		/// <summary>
		/// Returns clones of the boundary polylines of faces with a surface and no parent, so
		/// changing the returned curves leaves this solid unchanged. The capacity counts every
		/// face, including those not returned.
		/// </summary>
		public virtual List<Ge3dCurve> explode()
		{
			List<Ge3dCurve> result;

			int nCurves = 0;
			foreach( Ge3dSolid.Shell sh in this.m_shells )
			{
				nCurves =  nCurves + sh.faces.Count;
			}

			result = new List<Ge3dCurve>(nCurves);
			foreach( Ge3dSolid.Shell sh in this.m_shells )
			{
				foreach( Ge3dSolid.Face f in sh.faces )
				{
					if (null != f.surface && -1 == f.parentNo)
					{
						Ge3dPolyline cp = (Ge3dPolyline)f.surface.Clone();
						result.Add(cp);
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Sets the global tolerance to 1e-6 while feeding the surfaces of faces with no parent
		/// into the maker, builds the face set with the requested smoothing and this solid's
		/// smoothing angle, then restores the tolerance.
		/// </summary>
		public override Ge3dIndexedFaceSet asIndexedFaceSet(GbGraphicsWork buffer, GbProjection projection, GbTexture texture, [MarshalAs(UnmanagedType.U1)] bool isSmooth, [MarshalAs(UnmanagedType.U1)] bool to3ds)
		{
			double temp = Tolerance2.Tol;
			Tolerance2.Tol = 1e-6;
			Ge3dMakeIndexedFaceSet maker = new Ge3dMakeIndexedFaceSet();
			foreach( Ge3dSolid.Shell sh in this.m_shells )
			{
				foreach( Ge3dSolid.Face f in sh.faces )
				{
					if (f.surface != null && f.parentNo == -1)
					{
						f.surface._setIndexedFaceSet(maker, texture, to3ds);
					}
				}
			}
			Ge3dIndexedFaceSet result = maker.createIndexedFaceSetFast(isSmooth, m_smoothAngle);
			Tolerance2.Tol = temp;
			return result;
		}
		/// <summary>
		/// Returns null; callers get no local frame for a solid.
		/// </summary>
		public virtual Ge3dMatrix localToWorldMatrix()
		{
			return null;
		}
		public override void reversed()
		{
		}
		/// <summary>
		/// Flattens all vertex points shell by shell, in list order; with shells of 8 and 4
		/// vertices the result has 12 entries and the second shell's first vertex sits at index 8.
		/// setGripPoints reads back in the same order.
		/// </summary>
		public virtual Ge3dPoint[] getGripPoints()
		{
			int nItems = 0;
			foreach( Ge3dSolid.Shell sh in this.m_shells )
			{
				nItems = nItems + sh.vertices.Count;
			}

			Ge3dPoint[] result = new Ge3dPoint[nItems];
			nItems = 0;
			foreach( Ge3dSolid.Shell sh in this.m_shells )
			{
				foreach( Ge3dSolid.Vertex v in sh.vertices )
				{
					result[nItems++] = v.point;
				}
			}
			
			return result;
		}
		/// <summary>
		/// Assigns points in the same flattened order getGripPoints produces; the array must hold
		/// at least as many points as all shells have vertices.
		/// </summary>
		public virtual void setGripPoints(Ge3dPoint[] points, int[] flags)
		{
			int nItems = 0;
			foreach( Ge3dSolid.Shell sh in this.m_shells )
			{
				foreach( Ge3dSolid.Vertex v in sh.vertices )
				{
					v.point = points[nItems++];
				}
			}
		}
		/// <summary>
		/// Requires at least one shell whose vertex list is not empty.
		/// </summary>
		public virtual Ge3dPoint getSamplePoint()
		{
			return m_shells[0].vertices[0].point;
		}
		/// <summary>
		/// Passes each vertex through the parametric mapping; on the first failure it returns false
		/// with earlier vertices already moved.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool parametric(GbParametricParam param)
		{
			Ge3dPoint p;
			foreach( Ge3dSolid.Shell sh in this.m_shells )
			{
				foreach( Ge3dSolid.Vertex v in sh.vertices )
				{
					p = v.point;
					// A point is written back only after parametricPoint reports success.
					if (!param.parametricPoint(ref p)) return false; v.point = p;
				}
			}
			return true;
		}

		/// <summary>
		/// Moves the whole solid rigidly by the offset the mapping gives the first grip point: if
		/// (1,2,3) maps to (4,2,3), the solid is translated by (3,0,0). Needs at least one vertex.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool parametricProportional(GbParametricParam param)
		{
			Ge3dPoint[] gripPoints = this.getGripPoints();
			Ge3dPoint start = gripPoints[0];
			Ge3dPoint m = start;
			if (!param.parametricPoint(ref m)) return false;
			m.sub(ref start);
			this.translateBy(ref m);
			return true;
		}

		/// <summary>
		/// Translates only when the parameter reports the grip points as moving, by the first grip
		/// point's offset; returns true even when nothing moves or the point mapping fails.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool parametricNoParametric(GbParametricParam param)
		{
			Ge3dPoint[] gripPoints = this.getGripPoints();
			if (param.isMovementPoints(gripPoints))
			{
				Ge3dPoint start = gripPoints[0];
				Ge3dPoint moved = start;
				if (param.parametricPoint(ref moved)) 
				{
					
					moved.sub(ref start);
					this.translateBy(ref moved);	
				}
			}
			return true;
		}

		/// <summary>
		/// Under both global locks, rebuilds the buffer from index 0 at the projection's pixel
		/// accuracy, applies the joint matrix when one exists, and draws the result as polylines.
		/// </summary>
		public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer, GraphicsPen pen, GbBrush brush)
		{
			using (Lock smgt = new Lock(StObject.GlobalLocker))
			{
				using (Lock lsmgt = new Lock(StObject.GlobalLocker2))
				{
					double temp = gc.projection.m_pixelAccuracy;
					expand(buffer, 0, temp);
					Ge3dMatrix jointMatrix = getJointMatrix(gc.projection);
					if (jointMatrix != null) 
					{
						buffer.transformBy(jointMatrix);
					}
					buffer.displayPolyline(gc, pen);
				}
			}
		}
		/// <summary>
		/// Texture state is set first; the material itself is applied only when not picking, then
		/// each face with a surface and no parent renders through its curve.
		/// </summary>
		public override void renderFace(GlRenderingContext rc, GbGraphicsWork buffer, GbMaterial material)
		{
			material.isEnableTexture(rc);
			if (!rc.isPicking)
			{
				material.renderOn(rc);
			}
			foreach( Ge3dSolid.Shell sh in this.m_shells )
			{
				foreach( Ge3dSolid.Face f in sh.faces )
				{
					if (null != (f.surface) && (-1 == f.parentNo))
					{ 
						((GeCurve)f.surface).renderFace(rc, buffer, material);
					} 
				}
			}
		}
		public override void writeTo(BinaryWriter writer)
		{
			// Version 2 layout: smooth flag, smoothing angle, shell count, then each shell's
			// versioned record.
			StObject.WriteVersionNumber(writer, 2); 
			writer.Write(this.m_smooth);
			writer.Write(this.m_smoothAngle);
			int count = m_shells.Count;
			StObject.Write7BitEncodedInt(writer, count);

			foreach( Ge3dSolid.Shell sh in this.m_shells )
			{
				sh.writeTo(writer);
			}
		}

		/// <summary>
		/// Accepts versions 0, 1 and 2; only version 2 stores the smoothing angle, so for versions
		/// 0 and 1 m_smoothAngle keeps its current value, 0.0 after construction.
		/// </summary>
		public override void readFrom(BinaryReader reader)
		{
			int v = StObject.ReadVersionNumber(reader); 
			m_smooth = reader.ReadBoolean();
			if (2 <= v)
			{
				this.m_smoothAngle = reader.ReadDouble();
			}
			// Version 0 stores a single shell inline as nHandles and then vertex, edge and face
			// lists with no shell index or links, so those keep the -1 defaults from the Shell
			// constructor.
			if (0 == v)
			{
				m_shells = new List<Ge3dSolid.Shell>(1);
				Ge3dSolid.Shell shell = new Ge3dSolid.Shell();
				m_shells.Add(shell);

				shell.nHandles = StObject.Read7BitEncodedInt(reader);
				int i, nVertices, nEdges, nFaces;
				nVertices = StObject.Read7BitEncodedInt(reader);
				shell.vertices = new List<Ge3dSolid.Vertex>();
				for (i = 0; i < nVertices; i++)
				{
					Ge3dSolid.Vertex vertex = new Ge3dSolid.Vertex();
					vertex.readFrom(reader);
					shell.vertices.Add(vertex);
				}

				nEdges = StObject.Read7BitEncodedInt(reader);
				shell.edges = new List<Ge3dSolid.Edge>();
				for (i = 0; i < nEdges; i++)
				{
					Ge3dSolid.Edge edge = new Ge3dSolid.Edge();
					edge.readFrom(reader);
					shell.edges.Add(edge);
				}

				nFaces = StObject.Read7BitEncodedInt(reader);
				shell.faces = new List<Ge3dSolid.Face>();
				for (i = 0; i < nFaces; i++)
				{
					Ge3dSolid.Face face = new Ge3dSolid.Face();
					face.readFrom(reader);
					shell.faces.Add(face);
				}
			}
			else
			{
				// Versions 1 and 2 store a shell count followed by full shell records.
				int i, nItems;
				nItems = StObject.Read7BitEncodedInt(reader);
				m_shells = new List<Ge3dSolid.Shell>();
				for (i = 0; i < nItems; i++)
				{
					Ge3dSolid.Shell sh = new Ge3dSolid.Shell();
					sh.readFrom(reader);
					m_shells.Add(sh);
				}
			}
		}

		/// <summary>
		/// Block format without a version: smooth flag, angle, shell count and each shell's own
		/// block, all wrapped in one outer block.
		/// </summary>
		public override void writeToSpeed(BinaryWriter writer)
		{
			int nItems;
			using (MemoryStream stream = new MemoryStream(96))
			{
				using (BinaryWriter write = new BinaryWriter(stream,StSystem.Encoding))
				{	
					write.Write(this.m_smooth);
					write.Write(this.m_smoothAngle);
					nItems = m_shells.Count;
					StObject.Write7BitEncodedInt(write, nItems);
					foreach( Ge3dSolid.Shell sh in this.m_shells )
					{
						sh.writeToSpeed(write);
					}
					WriteToBlock(write, writer);
				  }
			}
		}

		/// <summary>
		/// Reads one length-prefixed block; an early end keeps the shells read so far and leaves
		/// the rest of the outer stream in place.
		/// </summary>
		public override void readFromSpeed(BinaryReader reader, GbModel model)
		{
			MemoryStream s = null;
			int Bytes = StObject.Read7BitEncodedInt(reader);
			s = new MemoryStream(reader.ReadBytes(Bytes));
			using (s)
			{	
				using (BinaryReader read = new BinaryReader(s,StSystem.Encoding))
				{
					try
					{					
						int i, nItems;
						m_smooth = read.ReadBoolean();
						m_smoothAngle =  read.ReadDouble();
						nItems = StObject.Read7BitEncodedInt(read);
						m_shells = new List<Ge3dSolid.Shell>();
						i = 0;
						while (i < nItems)
						{
								Ge3dSolid.Shell sh = new Ge3dSolid.Shell();
								sh.readFromSpeed(read, model);
								m_shells.Add(sh);
								i = i+1;
						}
					}
					catch (System.IO.EndOfStreamException)
					{
					}
				  }
			}
		}

		/// <summary>
		/// Under both global locks, builds a face set with smoothing turned off when the material's
		/// texture is transparent, locks its texture coordinates and hands its triangles to the
		/// mesh helper; always returns true.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		internal override bool setSGTriangles(GlRenderingContext rc, GbGraphicsWork buffer, GbMaterial material, SGMeshHelperWrap meshHelper)
		{
			GbProjection projection = rc.projection;

			using (Lock globalLock = new Lock(StObject.GlobalLocker))
			{
			  using (Lock visibilityLock = new Lock(StObject.GlobalLocker2))
			  {
				GbTexture texture = material.texture;
				bool isSmooth = smooth;
				if (isSmooth && (texture != null) && texture.isTransparent)
				{
					isSmooth = false;
				}
				Ge3dIndexedFaceSet faceSet;
				faceSet = asIndexedFaceSet(buffer, projection, texture, isSmooth, SGSceneGraph.UseMeshEdgeFlag);
				faceSet.lockTextureCoords = true;
				faceSet.setSGTriangles(rc, buffer, material, meshHelper);
			  }
			}
			return true;
		}

  #region IDisposable
  /// <summary>
  /// Only the disposing path does work, and it only suppresses finalization through Destruct.
  /// </summary>
  protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)  
  { 
    if(disposing) 
	{ 
		Destruct();
    } 
  }
  /// <summary>
  /// Standard dispose entry: runs the disposing path and suppresses finalization.
  /// </summary>
  public void Dispose() 
  { 
    Dispose(true); 
    GC.SuppressFinalize(this); 
  } 
  #endregion
	}
}
