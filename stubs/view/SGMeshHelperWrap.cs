// Stand-in for SGMeshHelperWrap, the managed wrapper of the native scene graph's mesh builder.
// It collects the triangle vertices handed to it (position, normal, texture coordinate, edge
// flag), in the order given, for SGSceneGraph.CreateSGMesh.
using System;
using System.Collections.Generic;

namespace Dramelia
{
    public class SGMeshHelperWrap : IDisposable
    {
        public readonly List<Ge3dPoint> Vertices = new List<Ge3dPoint>();
        public readonly List<Ge3dPoint> Normals = new List<Ge3dPoint>();
        public readonly List<Ge2dPoint> TexCoords = new List<Ge2dPoint>();
        public readonly List<bool> EdgeFlags = new List<bool>();
        private Ge3dPoint m_normal;
        private Ge2dPoint m_texCoord;
        private bool m_edgeFlag = true;

        public static SGMeshHelperWrap Create() { return new SGMeshHelperWrap(); }

        public void TexCoord(int unit, ref Ge2dPoint uv) { if (unit == 0) m_texCoord = uv; }
        public void Normal(ref Ge3dPoint normal) { m_normal = normal; }
        public void EdgeFlag(bool flag) { m_edgeFlag = flag; }

        /// <summary>Adds a vertex with the current normal, texture coordinate and edge flag.</summary>
        public void Vertex(ref Ge3dPoint point)
        {
            Vertices.Add(point);
            Normals.Add(m_normal);
            TexCoords.Add(m_texCoord);
            EdgeFlags.Add(m_edgeFlag);
        }

        public void Dispose() { Vertices.Clear(); Normals.Clear(); TexCoords.Clear(); EdgeFlags.Clear(); }
    }
}
