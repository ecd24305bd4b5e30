/*
 * Collects polygon faces as arrays of 2D points, keeping only faces with at least three vertices;
 * shorter inputs are silently ignored.
 */
using System.Collections.Generic;

namespace Dramelia
{
    public class Ge2dFaceCompressor
    {
        private List<Ge2dPoint[]> m_faceVecs;

        public Ge2dFaceCompressor(int capacity)
        {
            m_faceVecs = new List<Ge2dPoint[]>(capacity);
        }

        public void addFace(Ge2dPoint[] points, int[] idxPoint)
        {
            int len = idxPoint.Length;
            if (len > 2)
            {
                Ge2dPoint[] newPoints = new Ge2dPoint[len];
                for (int i = 0; i < len; ++i)
                {
                    // Copies the indexed points into a new array; every index must be a valid
                    // position in points.
                    newPoints[i] = points[idxPoint[i]];
                }
                m_faceVecs.Add(newPoints);
            }
        }
        public void addFace(Ge2dPoint[] points)
        {
            int len = points.Length;
            if (len > 2)
            {
                // Stores the caller's array itself, so later changes to it show in the stored
                // face.
                m_faceVecs.Add(points);
            }
        }
    }
}
