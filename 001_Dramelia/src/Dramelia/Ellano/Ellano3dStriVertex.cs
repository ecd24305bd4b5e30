/*
 * Represents a mesh vertex with an id, a 2D coordinate, a 3D coordinate and a normal. x, y and z
 * read and write the components of the 3D coordinate directly. transformBy moves the 3D coordinate
 * and the normal through a matrix and writes the results back into the existing point objects,
 * leaving the 2D coordinate unchanged. printOn writes the vertex out, and getNumber finds its
 * position in a list of vertices.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Dramelia.Ellano
{
    public class Ellano3dStriVertex : Ellano3dStriElement
    {
        protected int m_id;
        protected Ellano2dPoint m_coordinate2d;
        protected Ellano3dPoint m_coordinate3d;
        protected Ellano3dPoint m_normal;

        public new Ellano3dStriVertex copy()
        {
            return (Ellano3dStriVertex)Clone();
        }

        public new Ellano3dStriVertex clone()
        {
            return (Ellano3dStriVertex)MemberwiseClone();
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

        public Ellano3dStriVertex(int id, Ellano2dPoint coordinate2d, Ellano3dPoint coordinate3d, Ellano3dPoint normal, Boolean killed)
        {
            m_id = id;
            m_coordinate2d = coordinate2d;
            m_coordinate3d = coordinate3d;
            m_normal = normal;
            m_killed = killed;
        }

        /// <summary>
        /// Sets only the id; the coordinates and normal stay unset until they are assigned.
        /// </summary>
        protected Ellano3dStriVertex()
        {
            m_id = 0;

        }

        public int id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public Ellano2dPoint coordinate2d
        {
            get { return m_coordinate2d; }
            set { m_coordinate2d = value; }
        }

        public Ellano3dPoint coordinate3d
        {
            get { return m_coordinate3d; }
            set { m_coordinate3d = value; }
        }

        public Ellano3dPoint normal
        {
            get { return m_normal; }
            set { m_normal = value; }
        }

        public double x
        {
            get { return m_coordinate3d.x; }
            set { m_coordinate3d.x = value; }
        }

        public double y
        {
            get { return m_coordinate3d.y; }
            set { m_coordinate3d.y = value; }
        }

        public double z
        {
            get { return m_coordinate3d.z; }
            set { m_coordinate3d.z = value; }
        }

        /// <summary>
        /// Writes "(x , y , z)" with each value in round-trip "R" format so that it parses back to
        /// the same double, for example "(1.5 , -2 , 0.25)".
        /// </summary>
        public override void printOn(StreamWriter writer)
        {
            writer.Write("(");
            writer.Write(m_coordinate3d.x.ToString("R"));
            writer.Write(" , ");
            writer.Write(m_coordinate3d.y.ToString("R"));
            writer.Write(" , ");
            writer.Write(m_coordinate3d.z.ToString("R"));
            writer.Write(")");
        }

        /// <summary>
        /// The coordinate and normal are first copied into Ge3dPoint values. The position then goes
        /// through applyToPoint and the normal through applyToVector, so the matrix may treat them
        /// differently. Finally, set writes each result back into the existing object.
        /// </summary>
        public void transformBy(Ge2dMatrix m)
        {
            Ge3dPoint point = new Ge3dPoint(m_coordinate3d.x, m_coordinate3d.y, m_coordinate3d.z);
            Ge3dPoint vector = new Ge3dPoint(m_normal.x, m_normal.y, m_normal.z);
            m.applyToPoint(ref point);
            m.applyToVector(ref vector);
            m_coordinate3d.set((Ellano3dPoint)point);
            m_normal.set((Ellano3dPoint)vector);
        }

        /// <summary>
        /// Same steps as the overload above, for a Ge3dMatrix.
        /// </summary>
        public void transformBy(Ge3dMatrix m)
        {
            Ge3dPoint point = new Ge3dPoint(m_coordinate3d.x, m_coordinate3d.y, m_coordinate3d.z);
            Ge3dPoint vector = new Ge3dPoint(m_normal.x, m_normal.y, m_normal.z);
            m.applyToPoint(ref point);
            m.applyToVector(ref vector);
            m_coordinate3d.set((Ellano3dPoint)point);
            m_normal.set((Ellano3dPoint)vector);
        }

        /// <summary>
        /// Finds this vertex's position in allVertices by a linear IndexOf search, or returns -1
        /// when it is absent; this position can differ from id.
        /// </summary>
        public int getNumber(List<Ellano3dStriVertex> allVertices)
        {
            return (allVertices.IndexOf(this));
        }

    }
}
