/*
 * Represents a mesh edge between a start vertex and an end vertex, with a face on each side. Each
 * side face is known either as an object reference or as an integer index into a face list, and
 * the constructor chosen decides which. resetFaces turns stored indices into references once the
 * face list exists. printOn writes the edge out, and getNumber finds its position in a list of
 * edges.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    public class Ellano3dStriEdge : Ellano3dStriElement
    {
        protected Ellano3dStriVertex m_vertexStart;
        protected Ellano3dStriVertex m_vertexEnd;
        protected Ellano3dStriFace m_faceLeft;
        protected Ellano3dStriFace m_faceRight;
        /// <summary>
        /// Indices into the face list passed to resetFaces; a negative value means there is no face
        /// on that side.
        /// </summary>
        protected int m_faceLeftIndex;
        protected int m_faceRightIndex;

        public new Ellano3dStriEdge copy()
        {
            return (Ellano3dStriEdge)Clone();
        }

        public new Ellano3dStriEdge clone()
        {
            return (Ellano3dStriEdge)MemberwiseClone();
        }

        public new static int Dimension()
        {
            return (3);
        }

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
        /// Face references stay null here so that a later resetFaces looks them up from the
        /// indices.
        /// </summary>
        public Ellano3dStriEdge(Ellano3dStriVertex vertexStart, Ellano3dStriVertex vertexEnd, int faceLeft, int faceRight, Boolean killed)
        {
            m_vertexStart = vertexStart;
            m_vertexEnd = vertexEnd;
            m_faceLeft = null;
            m_faceRight = null;
            m_faceLeftIndex = faceLeft;
            m_faceRightIndex = faceRight;
            m_killed = killed;
        }

        /// <summary>
        /// Indices are set to -1, so resetFaces on this edge clears both references and a second
        /// call leaves them null.
        /// </summary>
        public Ellano3dStriEdge(Ellano3dStriVertex vertexStart, Ellano3dStriVertex vertexEnd, Ellano3dStriFace faceLeft, Ellano3dStriFace faceRight, Boolean killed)
        {
            m_vertexStart = vertexStart;
            m_vertexEnd = vertexEnd;
            m_faceLeft = faceLeft;
            m_faceRight = faceRight;
            m_faceLeftIndex = -1;
            m_faceRightIndex = -1;
            m_killed = killed;
        }

        protected Ellano3dStriEdge()
        {
        }

        public Ellano3dStriFace faceLeft
        {
            get { return m_faceLeft; }
            set { m_faceLeft = value; }
        }

        public Ellano3dStriFace faceRight
        {
            get { return m_faceRight; }
            set { m_faceRight = value; }
        }

        public Ellano3dStriVertex vertexStart
        {
            get { return m_vertexStart; }
            set { m_vertexStart = value; }
        }

        public Ellano3dStriVertex vertexEnd
        {
            get { return m_vertexEnd; }
            set { m_vertexEnd = value; }
        }

        public int faceLeftIndex
        {
            get { return m_faceLeftIndex; }
            set { m_faceLeftIndex = value; }
        }

        public int faceRightIndex
        {
            get { return m_faceRightIndex; }
            set { m_faceRightIndex = value; }
        }
        /// <summary>
        /// Writes the two vertices back to back with no separator, for example "(0 , 0 , 0)(1 , 0 ,
        /// 0)".
        /// </summary>
        public override void printOn(StreamWriter writer)
        {
            m_vertexStart.printOn(writer);
            m_vertexEnd.printOn(writer);
        }

        /// <summary>
        /// Finds this edge's position in allEdges by a linear IndexOf search, or returns -1 when
        /// the edge is not in the list.
        /// </summary>
        public int getNumber(List<Ellano3dStriEdge> allEdges)
        {
            return (allEdges.IndexOf(this));
        }

        public void resetFaces(List<Ellano3dStriFace> allFaces)
        {
            // A null reference is resolved from the stored index, while a reference that is
            // already set is cleared, so successive calls alternate between resolving and
            // clearing. Example: with m_faceLeftIndex 2, the first call sets allFaces[2] and the
            // next call sets null. An index past the end of allFaces throws
            // ArgumentOutOfRangeException.
            if (m_faceLeft == null)
            {
                int index = m_faceLeftIndex;

                if (index < 0)
                    m_faceLeft = null;  //face none
                else
                    m_faceLeft = allFaces[index];
            }
            else
                m_faceLeft = null;

            // The right side follows the same toggle, using m_faceRightIndex.
            if (m_faceRight == null)
            {
                int index = m_faceRightIndex;

                if (index < 0)
                    m_faceRight = null;  //face none
                else
                    m_faceRight = allFaces[index];
            }
            else
                m_faceRight = null;
        }
    }
}
