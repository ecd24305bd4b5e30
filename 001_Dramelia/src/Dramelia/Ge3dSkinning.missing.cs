using System.Collections.Generic;
using Dramelia.StPL;

namespace Dramelia
{
    public partial class Ge3dSkinning
    {
        /// <summary>
        /// Mesh rows: one per section curve, each expanded and then resampled by length to the
        /// point count of the densest section, so that point i of every row correspond (a ruled
        /// loft between neighbouring sections).
        /// </summary>
        public override void expand(GbGraphicsWork buffer, int startIndex, double tol)
        {
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                if (startIndex == 0) buffer.initialize();
                if (m_curves == null || m_curves.Count == 0) return;
                List<List<Ge3dPoint>> rows = new List<List<Ge3dPoint>>(m_curves.Count);
                int n = 0;
                foreach (Ge3dCurve c in m_curves)
                {
                    List<Ge3dPoint> row = SectionPoints(c, tol);
                    if (row.Count == 0) continue;
                    rows.Add(row);
                    if (row.Count > n) n = row.Count;
                }
                if (rows.Count == 0) return;
                foreach (List<Ge3dPoint> row in rows) AddRow(buffer, row.Count == n ? row : _resample(row, n));
                buffer.uSize = n;
                buffer.vSize = rows.Count;
            }
        }

        // n points spaced evenly by length along the point run (ends kept).
        private static List<Ge3dPoint> _resample(List<Ge3dPoint> row, int n)
        {
            List<Ge3dPoint> res = new List<Ge3dPoint>(n);
            double[] acc = new double[row.Count];
            for (int i = 1; i < row.Count; i++)
            {
                Ge3dPoint a = row[i - 1], b = row[i];
                acc[i] = acc[i - 1] + a.distance(ref b);
            }
            double total = acc[row.Count - 1];
            int seg = 1;
            for (int k = 0; k < n; k++)
            {
                if (row.Count == 1 || total <= 0) { res.Add(row[0]); continue; }
                double d = total * k / (n - 1);
                while (seg < row.Count - 1 && acc[seg] < d) seg++;
                double len = acc[seg] - acc[seg - 1];
                double t = len > 0 ? (d - acc[seg - 1]) / len : 0;
                Ge3dPoint p0 = row[seg - 1], p1 = row[seg];
                res.Add(new Ge3dPoint(p0.x + (p1.x - p0.x) * t, p0.y + (p1.y - p0.y) * t, p0.z + (p1.z - p0.z) * t));
            }
            return res;
        }

        /// <summary>
        /// Face set of the loft that Ge3dNurbsSurface.asSkinning makes from a NURBS surface's grid.
        /// </summary>
        public Ge3dIndexedFaceSet asIndexedFaceSetFromNURBS(GbGraphicsWork buffer, GbProjection projection, GbTexture texture, bool isSmooth, bool to3ds)
        {
            return asIndexedFaceSet(buffer, projection, texture, isSmooth, to3ds);
        }
    }
}
