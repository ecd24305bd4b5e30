/*
 * Sums triangle areas, each taken as half the length of the cross product of two edges from the
 * first vertex. A null face list gives 0, and null or killed faces are skipped.
 */
using System;

namespace Dramelia.Ellano
{
    public partial class Ellano3dSetOfTriangles
    {
        /// <summary>Sum of the areas of the triangles that are not killed.</summary>
        protected double getArea()
        {
            double a = 0.0;
            if (m_faces == null)
                return a;
            foreach (Ellano3dStriFace f in m_faces)
            {
                if (f == null || f.killed)
                    continue;
                double ux = f.vertex2.x - f.vertex1.x, uy = f.vertex2.y - f.vertex1.y, uz = f.vertex2.z - f.vertex1.z;
                double vx = f.vertex3.x - f.vertex1.x, vy = f.vertex3.y - f.vertex1.y, vz = f.vertex3.z - f.vertex1.z;
                // The cross product's length is the area of the parallelogram on u and v. For
                // example, vertices (0,0,0), (2,0,0) and (0,3,0) give u=(2,0,0), v=(0,3,0) and
                // c=(0,0,6), so the area is 3.
                double cx = uy * vz - uz * vy, cy = uz * vx - ux * vz, cz = ux * vy - uy * vx;
                a += 0.5 * Math.Sqrt(cx * cx + cy * cy + cz * cz);
            }
            return a;
        }
    }
}
