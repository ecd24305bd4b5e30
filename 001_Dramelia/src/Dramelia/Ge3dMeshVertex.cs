/*
 * A mesh vertex holds a point and the indices of the edges that meet at it. Those indices are
 * resolved through the owning mesh's edge list to return edge objects and, through those edges,
 * the distinct faces around the vertex. The mesh and index start unset (null and -1) and are
 * assigned from outside through the properties. getEdges, getFaces, linkTest and dump all need the
 * mesh set and every stored number valid in its edges list. Transforms move only the point, and
 * two binary formats store the index, edge numbers and point.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Dramelia.StPL;

namespace Dramelia {
    public class Ge3dMeshVertex : GeGeometry {
        /// <summary>
        /// 所属网格
        /// </summary>
        private Ge3dMesh _Mesh = null;
        /// <summary>
        /// 编号
        /// </summary>
        private int _Index = -1;
        /// <summary>
        /// 连接的边列表
        /// </summary>
        private List<int> _EdgeNumbers = null;


        /// <summary>
        /// 顶点坐标
        /// </summary>
        public Ge3dPoint point;

        public Ge3dMeshVertex Duplicate() {
            return (Ge3dMeshVertex)Clone();
        }
        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares this vertex's _EdgeNumbers list and mesh
        /// reference until postCopy replaces them.
        /// </summary>
        public Ge3dMeshVertex clone() {
            return (Ge3dMeshVertex)this.MemberwiseClone();
        }
        /// <summary>
        /// 给定顶点坐标构造
        /// </summary>
        /// <param name="p"></param>
        public Ge3dMeshVertex(Ge3dPoint p) {
            // A new vertex is detached: it has no mesh and index -1 until a mesh assigns them.
            _Mesh = null;
            _Index = -1;
            point = p;
            _EdgeNumbers = new List<int>();
        }
        /// <summary>
        /// 默认构造
        /// </summary>
        public Ge3dMeshVertex() {
            _Mesh = null;
            _Index = -1;
            _EdgeNumbers = new List<int>();
        }
        /// <summary>
        /// 获取或设置所属网格对象。
        /// </summary>
        /// <value>The mesh.</value>
        public Ge3dMesh mesh {
            get { return _Mesh; }
            set { _Mesh = value; }
        }
        /// <summary>
        /// Gets the index.
        /// </summary>
        /// <value>The index.</value>
        public int index {
            get { return _Index; }
            set { _Index = value; }
        }
        /// <summary>
        /// Gets the used edge number array.
        /// </summary>
        /// <value>
        /// The used edge number array.
        /// </value>
        public List<Int32> edgeNumbers {
            get { return _EdgeNumbers; }
            set { _EdgeNumbers = value; }
        }
        /// <summary>
        /// Get the edges that meet at this vertex.
        /// </summary>
        /// <returns></returns>
        public List<Ge3dMeshEdge> getEdges() {
            // Each stored number is an index into _Mesh.edges, so a null mesh or a stale number
            // throws here. For example, numbers {3, 7} give [edges[3], edges[7]] in stored order.
            var meshedgearr = new List<Ge3dMeshEdge>(_EdgeNumbers.Count);
            int edgenr;
            var enumerator = _EdgeNumbers.GetEnumerator();
            if (enumerator.MoveNext()) {
                do {
                    edgenr = enumerator.Current;
                    meshedgearr.Add(_Mesh.edges[edgenr]);
                } while (enumerator.MoveNext());
            }
            return meshedgearr;
        }
        /// <summary>
        /// 获取相连的曲面。
        /// </summary>
        /// <returns>Ge3dMeshFace[].</returns>
        public List<Ge3dMeshFace> getFaces() {
            // Contains keeps a face shared by two of this vertex's edges from appearing twice, and
            // faces stay in order of first encounter.
            var connectedFaces = new List<Ge3dMeshFace>();
            foreach (Ge3dMeshEdge edge in this.getEdges())
                foreach (Ge3dMeshFace faceOfEdge in edge.getFaces())
                    if (!connectedFaces.Contains(faceOfEdge))
                        connectedFaces.Add(faceOfEdge);
            return connectedFaces;
        }
        /// <summary>
        ///  添加一条边到顶点_EdgeNumbers列表里。
        /// </summary>
        /// <param name="e">Ge3dMeshEdge.</param>
        public void addEdgeList(Ge3dMeshEdge e) {
            // Debug.Assert only checks in debug builds.
            Debug.Assert(e.index >= 0);
            // Skipping numbers already present makes the list behave as a set of edge indices.
            if (!_EdgeNumbers.Contains(e.index))
                _EdgeNumbers.Add(e.index);
        }
        /// <summary>
        /// 从顶点_EdgeNumbers列表里删除一条边。
        /// </summary>
        /// <param name="e">Ge3dMeshEdge.</param>
        public void removeEdgeList(Ge3dMeshEdge e) {
            Debug.Assert(e.index >= 0);
            // List.Remove drops the first matching entry and does nothing if the number is absent.
            _EdgeNumbers.Remove(e.index);
        }
        /// <summary>
        /// Verifies that the link between a vertex and its edges
        /// is established on both sides.
        /// </summary>
        /// <returns>Boolean.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool linkTest() {
            Ge3dMeshEdge ed;

            // 判断顶点是否是边的首点或尾点
            var enumerator = getEdges().GetEnumerator();
            if (enumerator.MoveNext()) {
                do {
                    ed = enumerator.Current;
                    // Returns false at the first edge whose start and end vertex numbers both
                    // differ from this index. For index 5, an edge 5→9 passes and 2→9 fails. With
                    // no edges the result is true.
                    if (_Index != ed.startVertexNo && _Index != ed.endVertexNo)
                        return false;
                } while (enumerator.MoveNext());
            }
            return true;
        }


        /// <summary>
        /// Postcopies this instance.
        /// </summary>
        /// <returns>Ge3dMeshVertex.</returns>
        public override StObject postCopy() {
            // Run after a memberwise copy, this detaches the copy from the mesh and gives it its
            // own edge-number list, so later edits do not reach the original.
            _Mesh = null;
            _Index = -1;
            _EdgeNumbers = new List<int>(_EdgeNumbers);
            return this;
        }

        public override void transformBy(Ge3dMatrix m) {
            // Only the coordinates change; edge numbers and mesh links stay as they are.
            point.transformBy(m);
        }
        public override void transformBy(Ge2dMatrix m) {
            point.transformBy(m);
        }
        public override void translateBy(ref Ge3dPoint v) {
            point.translateBy(ref v);
        }
        public override void translateBy(ref Ge2dPoint v) {
            point.translateBy(ref v);
        }

        /// <summary>
        /// Dumps this instance.
        /// </summary>
        public void dump() {
            // The whole dump is one trace line, ended by the WriteLine below.
            Trace.Write("Vertex (id = " + _Index);
            Trace.Write("\tx = " + point.x);
            Trace.Write("\ty = " + point.y);
            Trace.Write("\tz = " + point.z);
            Trace.Write("\tedges =");
            foreach (Ge3dMeshEdge e in getEdges())
                Trace.Write(" " + e.index);
            Trace.WriteLine(")");
        }
        /// <summary>
        /// Writes to.
        /// </summary>
        /// <param name="writer">Writer.</param>
        public override void writeTo(System.IO.BinaryWriter writer) {
            // The layout is version 0, then index, edge count and each edge number as 7-bit
            // encoded ints, then the point. readFrom must read in this same order.
            WriteVersionNumber(writer, 0);
            Write7BitEncodedInt(writer, _Index);
            Write7BitEncodedInt(writer, _EdgeNumbers.Count);
            foreach (Int32 i in _EdgeNumbers)
                Write7BitEncodedInt(writer, i);
            point.writeTo(writer);
        }
        /// <summary>
        /// Reads from.
        /// </summary>
        /// <param name="reader">Reader.</param>
        public override void readFrom(System.IO.BinaryReader reader) {
            ReadVersionNumber(reader);
            // Edge numbers are appended to the existing list rather than replacing it, so entries
            // already present are kept.
            _Index = Read7BitEncodedInt(reader);
            int num = Read7BitEncodedInt(reader);
            // A count of zero or less reads no edge numbers.
            if (0 < num)
                do {
                    _EdgeNumbers.Add(Read7BitEncodedInt(reader));
                } while (--num > 0);
            point.readFrom(reader);
        }

        // Speed overriders
        /// <summary>
        /// Writes to speed.
        /// </summary>
        /// <param name="writer">Writer.</param>
        public virtual void writeToSpeed(System.IO.BinaryWriter writer) {
            System.IO.BinaryWriter writerLocal = null;
            // The fields are first written to a memory buffer and then handed to WriteToBlock.
            // readFromSpeed expects a 7-bit length followed by that many bytes, so the block
            // written here must have that framing. Unlike writeTo, there is no version number.
            using (System.IO.MemoryStream memStream = new System.IO.MemoryStream(96))
            using (writerLocal = new System.IO.BinaryWriter(memStream, StSystem.Encoding)) {
                Write7BitEncodedInt(writerLocal, _Index);
                Write7BitEncodedInt(writerLocal, _EdgeNumbers.Count);
                foreach (int i in _EdgeNumbers)
                    Write7BitEncodedInt(writerLocal, i);
                point.writeToSpeed(writerLocal);
                WriteToBlock(writerLocal, writer);
            }
        }
        /// <summary>
        /// Reads from speed.
        /// </summary>
        /// <param name="reader">Reader.</param>
        /// <param name="model">GbModel.</param>
        public virtual void readFromSpeed(System.IO.BinaryReader reader, GbModel model) {
            System.IO.BinaryReader readerLocal = null;
            int num = Read7BitEncodedInt(reader);
            // Reading the whole block first means the outer reader moves past this vertex even if
            // parsing inside the block stops early.
            using (System.IO.MemoryStream memStream = new System.IO.MemoryStream(reader.ReadBytes(num)))
            using (readerLocal = new System.IO.BinaryReader(memStream, StSystem.Encoding)) {
                // An EndOfStreamException inside the block is swallowed, keeping whatever fields
                // were read. A short block therefore ends silently and may leave the point partly
                // read.
                try {
                    _Index = Read7BitEncodedInt(readerLocal);
                    int num1 = Read7BitEncodedInt(readerLocal);
                    for (int i = 0; i < num1; i++)
                        _EdgeNumbers.Add(Read7BitEncodedInt(readerLocal));
                    point.readFromSpeed(readerLocal, model);
                } catch (System.IO.EndOfStreamException) {
                }
            }
        }
    }
}
