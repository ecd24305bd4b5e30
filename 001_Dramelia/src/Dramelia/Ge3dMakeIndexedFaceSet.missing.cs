using System.Collections.Generic;

namespace Dramelia
{
    public partial class Ge3dMakeIndexedFaceSet
    {
        /// <summary>
        /// Builds the face set: equal corners (same position, and same texture point when every
        /// face has texture points) share one point; each corner keeps its face normal, blended
        /// with the normals of the other corners at that point within smoothAngle when isSmooth
        /// (SmoothNormals; an angle near 0 takes the system setting). Null when no face was added.
        /// </summary>
        public Ge3dIndexedFaceSet createIndexedFaceSetFast(bool isSmooth, double smoothAngle)
        {
            int nf = faces.Count;
            if (nf == 0) return null;
            bool tex = texFaces.Count == nf;
            List<Ge3dPoint> pts = new List<Ge3dPoint>(totalPoints);
            List<Ge2dPoint> uvs = tex ? new List<Ge2dPoint>(totalPoints) : null;
            Dictionary<(double, double, double, double, double), int> map = new Dictionary<(double, double, double, double, double), int>(totalPoints);
            List<int[]> index = new List<int[]>(nf);
            List<Ge3dPoint[]> cornerNormals = new List<Ge3dPoint[]>(nf);
            List<List<int>> normalRef = new List<List<int>>(totalPoints);
            List<Ge3dPoint> flat = new List<Ge3dPoint>(totalPoints);
            for (int f = 0; f < nf; f++)
            {
                Ge3dPoint[] fp = faces[f];
                int[] idx = new int[fp.Length];
                Ge3dPoint[] ns = new Ge3dPoint[fp.Length];
                for (int k = 0; k < fp.Length; k++)
                {
                    Ge2dPoint uv = tex ? texFaces[f][k] : new Ge2dPoint();
                    var key = (fp[k].x, fp[k].y, fp[k].z, uv.x, uv.y);
                    int i;
                    if (!map.TryGetValue(key, out i))
                    {
                        i = pts.Count;
                        map.Add(key, i);
                        pts.Add(fp[k]);
                        if (tex) uvs.Add(uv);
                        normalRef.Add(new List<int>());
                    }
                    idx[k] = i;
                    ns[k] = normals[f];
                    normalRef[i].Add(flat.Count);
                    flat.Add(normals[f]);
                }
                index.Add(idx);
                cornerNormals.Add(ns);
            }
            if (isSmooth)
            {
                Ge3dPoint[] arr = flat.ToArray();
                SmoothNormals(normalRef, arr, smoothAngle);
                int c = 0;
                foreach (Ge3dPoint[] ns in cornerNormals)
                    for (int k = 0; k < ns.Length; k++) ns[k] = arr[c++];
            }
            Ge3dIndexedFaceSet set = new Ge3dIndexedFaceSet(pts.ToArray(), index, cornerNormals, tex ? uvs.ToArray() : null);
            set.smooth = isSmooth;
            set.smoothAngle = smoothAngle;
            return set;
        }
    }
}
