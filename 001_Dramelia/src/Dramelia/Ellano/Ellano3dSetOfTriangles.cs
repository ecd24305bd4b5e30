/*
 * Holds a triangle mesh as four lists (vertices, edges, faces and pairs of duplication) plus an
 * area that is computed on first request and then kept. Volumes are sums over the faces: volume
 * adds each face's own volume, and volumeWithPlane adds each face's volume measured against the
 * given plane. The transformBy overloads move every vertex in place through the given matrix. The
 * lists are held by reference, so callers that passed in or fetched a list see every later change
 * to it.
 */
using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    public partial class Ellano3dSetOfTriangles : EllanoGeometry
    {
        protected List<Ellano3dStriVertex> m_vertices;
        protected List<Ellano3dStriEdge> m_edges;
        protected List<Ellano3dStriFace> m_faces;
        protected List<Ellano3dStriPairOfDuplication> m_pairOfDuplications;

        //CalculatedValue
        protected ValueType m_area;

        public new Ellano3dSetOfTriangles copy()
        {
            return (Ellano3dSetOfTriangles)Clone();
        }

        public new Ellano3dSetOfTriangles clone()
        {
            // Shallow copy: the copy shares all four lists with the original.
            return (Ellano3dSetOfTriangles)MemberwiseClone();
        }

        public new static int Dimension()
        {
            return (3);
        }

        /// <summary>
        /// Returns the zero value of GhlType rather than a named member; the instance override
        /// below does the same.
        /// </summary>
        public new static GhlType NameInGeometryType()
        {
            return (0);
        }

        public override int dimension()
        {
            return (3);
        }

        public override GhlType nameInGeometryType()
        {
            return (0);
        }

        /// <summary>
        /// Stores the lists without copying them; area may be null so that the area method computes
        /// it on its first call.
        /// </summary>
        public Ellano3dSetOfTriangles(List<Ellano3dStriVertex> vertexArray, List<Ellano3dStriEdge> edgeArray, List<Ellano3dStriFace> faceArray, List<Ellano3dStriPairOfDuplication> pdArray, ValueType area)
        {
            m_vertices = vertexArray;
            m_edges = edgeArray;
            m_faces = faceArray;
            m_pairOfDuplications = pdArray;
            m_area = area;
        }

        /// <summary>
        /// Leaves every list null, so counts, volumes and index access throw NullReferenceException
        /// until the lists are assigned.
        /// </summary>
        protected Ellano3dSetOfTriangles()
        {

        }

        /// <summary>
        /// Calls getArea only while the cache is null and keeps the result. transformBy and the
        /// list setters do not clear the cache, so later calls return the first value. The unboxing
        /// cast requires the stored value to be a boxed double.
        /// </summary>
        public double area()
        {
            if (m_area == null)
                m_area = getArea();
            return (double)m_area;
        }

        /// <summary>
        /// The index goes to the list unchecked, so an out-of-range i throws
        /// ArgumentOutOfRangeException; the other getters and setters behave the same way.
        /// </summary>
        public Ellano3dStriEdge get_edge(int i)
        {
            return m_edges[i];
        }

        public void set_edge(int i, Ellano3dStriEdge v)
        {
            m_edges[i] = v;
        }

        public Ellano3dStriFace get_face(int i)
        {
            return m_faces[i];
        }

        public void set_face(int i, Ellano3dStriFace v)
        {
            m_faces[i] = v;
        }

        public Ellano3dStriVertex get_vertex(int i)
        {
            return m_vertices[i];
        }

        public void set_vertex(int i, Ellano3dStriVertex v)
        {
            m_vertices[i] = v;
        }

        /// <summary>
        /// IndexerName gives this indexer the name pairOfDuplication for languages that use named
        /// indexers; C# callers still write set[i].
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("pairOfDuplication")]
        public Ellano3dStriPairOfDuplication this[int i]
        {
            get { return m_pairOfDuplications[i]; }
            set { m_pairOfDuplications[i] = value; }
        }


        public List<Ellano3dStriEdge> edges
        {
            get { return m_edges; }
            set { m_edges = value; }
        }

        public List<Ellano3dStriFace> faces
        {
            get { return m_faces; }
            set { m_faces = value; }
        }

        public List<Ellano3dStriVertex> vertices
        {
            get { return m_vertices; }
            set { m_vertices = value; }
        }

        public List<Ellano3dStriPairOfDuplication> pairOfDuplications
        {
            get { return m_pairOfDuplications; }
            set { m_pairOfDuplications = value; }
        }

        public int numberOfEdges()
        {
            return m_edges.Count;
        }

        public int numberOfFaces()
        {
            return m_faces.Count;
        }

        public int numberOfPairOfDuplication()
        {
            return m_pairOfDuplications.Count;
        }

        public int numberOfVertices()
        {
            return m_vertices.Count;
        }

        /// <summary>
        /// An empty face list gives 0. Face volumes carry a sign, so faces with volumes 2.0 and
        /// -0.5 give 1.5.
        /// </summary>
        public double volume()
        {
            int i;
            double entireVolume = 0;
            for (i = 0; i < m_faces.Count; ++i)
                entireVolume = m_faces[i].volume() + entireVolume;
            return (entireVolume);
        }

        public double volumeWithPlane(Ellano3dPlane plane)
        {
            int i;
            double entireVolume = 0;
            for (i = 0; i < m_faces.Count; ++i)
                entireVolume = m_faces[i].volumeWithPlane(plane) + entireVolume;
            return (entireVolume);
        }

        /// <summary>
        /// The count is read once before the loop, and each vertex moves its own coordinate and
        /// normal.
        /// </summary>
        public void transformBy(Ge2dMatrix m)
        {
            int i;
            int size = m_vertices.Count;

            for (i = 0; i < size; ++i)
                m_vertices[i].transformBy(m);
        }

        public void transformBy(Ge3dMatrix m)
        {
            int i;
            int size = m_vertices.Count;

            for (i = 0; i < size; ++i)
                m_vertices[i].transformBy(m);
        }

    }
}
