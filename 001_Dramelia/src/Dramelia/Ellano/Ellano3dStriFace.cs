/*
 * Represents a mesh triangle by three vertices and three edges and computes the signed volume
 * between the triangle and a reference plane. volume takes each vertex's z value as its height
 * over its x, y position. volumeWithPlane instead projects each vertex onto a given plane for its
 * 2D position and onto the plane's normal line for its height. Both split the solid into a prism
 * up to the lowest height, from getVolumeOfTriangularPrism, and a pyramid above it, from
 * getVolumeOfPyramid, and add the two.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Dramelia.Ellano
{
    public class Ellano3dStriFace : Ellano3dStriElement
    {
        protected Ellano3dStriVertex m_vertex1;
        protected Ellano3dStriVertex m_vertex2;
        protected Ellano3dStriVertex m_vertex3;
        protected Ellano3dStriEdge m_edge1;
        protected Ellano3dStriEdge m_edge2;
        protected Ellano3dStriEdge m_edge3;

        public new Ellano3dStriFace copy()
        {
            return (Ellano3dStriFace)Clone();
        }

        public new Ellano3dStriFace clone()
        {
            return (Ellano3dStriFace)MemberwiseClone();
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

        public Ellano3dStriFace(Ellano3dStriVertex vertex1, Ellano3dStriVertex vertex2, Ellano3dStriVertex vertex3, Ellano3dStriEdge edge1, Ellano3dStriEdge edge2, Ellano3dStriEdge edge3, Boolean killed)
        {
            m_vertex1 = vertex1;
            m_vertex2 = vertex2;
            m_vertex3 = vertex3;
            m_edge1 = edge1;
            m_edge2 = edge2;
            m_edge3 = edge3;
            m_killed = killed;
        }

        protected Ellano3dStriFace()
        {
        }

        public Ellano3dStriVertex vertex1
        {
            get { return m_vertex1; }
            set { m_vertex1 = value; }
        }

        public Ellano3dStriVertex vertex2
        {
            get { return m_vertex2; }
            set { m_vertex2 = value; }
        }

        public Ellano3dStriVertex vertex3
        {
            get { return m_vertex3; }
            set { m_vertex3 = value; }
        }

        public Ellano3dStriEdge edge1
        {
            get { return m_edge1; }
            set { m_edge1 = value; }
        }

        public Ellano3dStriEdge edge2
        {
            get { return m_edge2; }
            set { m_edge2 = value; }
        }

        public Ellano3dStriEdge edge3
        {
            get { return m_edge3; }
            set { m_edge3 = value; }
        }

        public double volume()
        {
            // The list is pre-sized with three null entries so that points[0], points[1] and
            // points[2] can be assigned by index.
            List<Ellano2dPoint> points = new List<Ellano2dPoint>(new Ellano2dPoint[3]);
            double[] heights;

            heights = new double[3];
            points[0] = new Ellano2dPoint(m_vertex1.x, m_vertex1.y);
            points[1] = new Ellano2dPoint(m_vertex2.x, m_vertex2.y);
            points[2] = new Ellano2dPoint(m_vertex3.x, m_vertex3.y);
            heights[0] = m_vertex1.z;
            heights[1] = m_vertex2.z;
            heights[2] = m_vertex3.z;
            double dummy = getVolumeOfPyramid(points, heights);
            return (getVolumeOfTriangularPrism(points, heights) + dummy);
        }

        public double volumeWithPlane(Ellano3dPlane aPlane)
        {
            List<Ellano2dPoint> points = new List<Ellano2dPoint>(new Ellano2dPoint[3]);
            double[] heights;

            heights = new double[3];
            // Line through the plane's location along its unit normal; the parameter of a vertex's
            // projection onto this line serves as that vertex's height.
            Ellano3dLine line = Ellano3dLine.PointDirection(aPlane.position.location, aPlane.position.axis.unitVector());
            Ellano3dPoint vertex3DCoordinate;
            vertex3DCoordinate = m_vertex1.coordinate3d;
            // The 2D parameter of the first projection onto the plane becomes the vertex's
            // position for the area and distance terms.
            points[0] = aPlane.projectionsWith(vertex3DCoordinate, true)[0].parameter;
            heights[0] = ((Ellano3dPointOnCurve)line.projectionsWith(vertex3DCoordinate, true)[0]).parameter;
            vertex3DCoordinate = m_vertex2.coordinate3d;
            points[1] = aPlane.projectionsWith(vertex3DCoordinate, true)[0].parameter;
            heights[1] = ((Ellano3dPointOnCurve)line.projectionsWith(vertex3DCoordinate, true)[0]).parameter;

            vertex3DCoordinate = m_vertex3.coordinate3d;
            points[2] = aPlane.projectionsWith(vertex3DCoordinate, true)[0].parameter;
            heights[2] = ((Ellano3dPointOnCurve)line.projectionsWith(vertex3DCoordinate, true)[0]).parameter;
            double dummy = getVolumeOfPyramid(points, heights);
            return (getVolumeOfTriangularPrism(points, heights) + dummy);
        }

        public override void printOn(StreamWriter writer)
        {
            m_vertex1.printOn(writer);
            m_vertex2.printOn(writer);
            m_vertex3.printOn(writer);
        }

        /// <summary>
        /// Above the lowest vertex the solid is a pyramid whose apex is that vertex and whose base
        /// is the vertical trapezoid over the opposite side. Its volume is the trapezoid area times
        /// the apex's distance from that side, divided by 3. Example: points (0,0), (1,0), (0,1)
        /// with heights 0, 0, 3. The lowest vertex is index 0, the opposite side has length 1.4142
        /// and lies 0.7071 away, the trapezoid area is (3 + 0) * 1.4142 * 0.5 = 2.1213, and the
        /// volume is 2.1213 * 0.7071 / 3 = 0.5.
        /// </summary>
        protected double getVolumeOfPyramid(List<Ellano2dPoint> aPoints, double[] heights)
        {
            double minHeight;
            int indexMin = 0;

            minHeight = heights[0];
            int indexThird;
            int indexSecond;
            double height = heights[1];

            // Strict comparisons keep the earlier index as the lowest when heights tie. After both
            // tests, indexSecond and indexThird are the two other indices.
            if (height < minHeight)
            {
                indexSecond = 0;
                indexMin = 1;
                minHeight = height;
            }
            else
                indexSecond = 1;

            double height3 = heights[2];

            if (height3 < minHeight)
            {
                indexThird = indexMin;
                indexMin = 2;
                minHeight = height3;
            }
            else
                indexThird = 2;
            double projectedArea;
            double triangleHeight;
            Ellano2dLine tmpIntPtr = Ellano2dLine.PointPoint(aPoints[indexSecond], aPoints[indexThird]);
            // Perpendicular distance from the lowest point to the line through the other two
            // points.
            triangleHeight = aPoints[indexMin].distanceFrom(tmpIntPtr.projectionsWith(aPoints[indexMin], false)[0]);
            // Holds the length of the side between the other two points, which serves as the
            // trapezoid's base.
            projectedArea = aPoints[indexThird].distanceFrom(aPoints[indexSecond]);
            double pyramid;
            pyramid = ((heights[indexThird] - minHeight) + (heights[indexSecond] - minHeight)) * projectedArea * 0.5;

            // The pyramid takes the sign of the triangle's signed area so that it matches the
            // prism term.
            if (aPoints[0].areaOfTriangle_with(aPoints[1], aPoints[2]) < 0)
                pyramid = -pyramid;
            return (pyramid * triangleHeight / 3);
        }

        /// <summary>
        /// Prism from the reference plane up to the lowest of the three heights: the signed
        /// triangle area times that height. With heights 1, 1, 1 the whole volume equals the area,
        /// and the pyramid term is 0.
        /// </summary>
        protected double getVolumeOfTriangularPrism(List<Ellano2dPoint> aPoints, double[] heights)
        {
            int i;
            double minHeight = 0;

            double dummy = heights[0];

            // Each pass keeps the smaller of the running minimum and the next height, which leaves
            // the minimum of all three.
            for (i = 1; i < 3; ++i)
            {
                double height = heights[i];
                if (dummy < height)
                    minHeight = dummy;
                else
                    minHeight = height;
                dummy = minHeight;
            }
            return (aPoints[0].areaOfTriangle_with(aPoints[1], aPoints[2]) * minHeight);
        }

    }
}
