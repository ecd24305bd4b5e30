using System;
using System.Collections.Generic;

namespace Dramelia
{
    public partial class Ge3dFaceCompressor
    {
        /// <summary>
        /// Merges the faces' points lying within tol of each other into shared vertices and gives
        /// each face as vertex indexes. Repeated neighbours within a face collapse; a face left
        /// with fewer than three vertices is dropped. False when no face remains.
        /// </summary>
        public bool compress(out Ge3dPoint[] vertices, out List<int[]> faces, double tol)
        {
            if (tol <= 0) tol = 1e-6;
            List<Ge3dPoint> verts = new List<Ge3dPoint>();
            Dictionary<(long, long, long), List<int>> cells = new Dictionary<(long, long, long), List<int>>();
            faces = new List<int[]>(m_list.Count);
            foreach (Ge3dPoint[] pts in m_list)
            {
                List<int> idx = new List<int>(pts.Length);
                foreach (Ge3dPoint p in pts)
                {
                    int v = _find(verts, cells, p, tol);
                    if (idx.Count == 0 || idx[idx.Count - 1] != v) idx.Add(v);
                }
                while (idx.Count > 1 && idx[0] == idx[idx.Count - 1]) idx.RemoveAt(idx.Count - 1);
                if (idx.Count > 2) faces.Add(idx.ToArray());
            }
            vertices = verts.ToArray();
            return faces.Count > 0;
        }

        // Index of the vertex within tol of p (searched in the neighbouring grid cells), added if none.
        private static int _find(List<Ge3dPoint> verts, Dictionary<(long, long, long), List<int>> cells, Ge3dPoint p, double tol)
        {
            double size = tol * 2;
            long cx = (long)Math.Floor(p.x / size), cy = (long)Math.Floor(p.y / size), cz = (long)Math.Floor(p.z / size);
            for (long i = cx - 1; i <= cx + 1; i++)
                for (long j = cy - 1; j <= cy + 1; j++)
                    for (long k = cz - 1; k <= cz + 1; k++)
                    {
                        List<int> list;
                        if (!cells.TryGetValue((i, j, k), out list)) continue;
                        foreach (int v in list)
                        {
                            Ge3dPoint q = verts[v];
                            if (q.distance(ref p) <= tol) return v;
                        }
                    }
            List<int> cell;
            if (!cells.TryGetValue((cx, cy, cz), out cell)) cells.Add((cx, cy, cz), cell = new List<int>());
            cell.Add(verts.Count);
            verts.Add(p);
            return verts.Count - 1;
        }
    }
}
