/*
 * Collects polygon faces for an indexed face set. Each addFace overload drops points that equal
 * the next point (the last point is compared with the first), computes the face normal when none
 * is given, and passes the result to AppendFace, which discards faces left with two or fewer
 * points. The faces, normals and vertex lists grow in step, one entry per accepted face. texFaces
 * only gains an entry when texture points came with the face. totalPoints sums the point counts of
 * all accepted faces. SmoothNormals is a static helper that adjusts normals within groups of
 * indices.
 */
using System;
using System.Collections.Generic;

using System.Linq;

namespace Dramelia
{
    public partial class Ge3dMakeIndexedFaceSet
    {
        /// <summary>
        /// Sum of point counts of accepted faces after duplicate removal; for example, a triangle
        /// and a quad give 7.
        /// </summary>
        private int totalPoints;

        private List<Ge3dPoint[]> faces;
        private List<Ge3dPoint> normals;
        /// <summary>
        /// Only filled for faces added with texture points, so its indices line up with faces only
        /// while every face carries them.
        /// </summary>
        private List<Ge2dPoint[]> texFaces;
        /// <summary>
        /// Holds the vertex_flag passed with each accepted face, at the same index as its face and
        /// normal.
        /// </summary>
        private List<int> vertex;

        public Ge3dMakeIndexedFaceSet(int capacity)
        {
            totalPoints = 0;

            faces = new List<Ge3dPoint[]>(capacity);
            normals = new List<Ge3dPoint>(capacity);
            texFaces = new List<Ge2dPoint[]>(capacity);
            vertex = new List<int>(capacity);
        }

        /// <summary>
        /// Same as the capacity constructor called with 100.
        /// </summary>
        public Ge3dMakeIndexedFaceSet()
        {
            totalPoints = 0;

            faces = new List<Ge3dPoint[]>(100);
            normals = new List<Ge3dPoint>(100);
            texFaces = new List<Ge2dPoint[]>(100);
            vertex = new List<int>(100);
        }

        public int numPoints()
        {
            return totalPoints;
        }

        public int numFaces()
        {
            return faces.Count;
        }

        /// <summary>
        /// Uses the given normal as it is and skips the zero-plane test done by the overloads that
        /// compute the normal; faces that end up too short are still dropped by AppendFace.
        /// </summary>
        public void addFace(Ge3dPoint[] points, Ge3dPoint normal, Ge2dPoint[] tex_points, int vertex_flag)
        {
            // 始点と終点が同じだった場合は、後ろを削る
            Ge2dPoint[] outTexPoint = null;
            Ge3dPoint[] outPoint = null;

            RemoveDuplicatePoints(points, tex_points, out outPoint, out outTexPoint);

            AppendFace(outPoint, normal, outTexPoint, vertex_flag);
        }

        /// <summary>
        /// Texture points must be as many as points, since RemoveDuplicatePoints drops both at the
        /// same index.
        /// </summary>
        public void addFace(Ge3dPoint[] points, Ge2dPoint[] tex_points, int vertex_flag)
        {
            Ge3dPoint[] outPoint = null;
            RemoveDuplicatePoints(points, tex_points, out outPoint, out var outTexPoint);
            // Faces with two or fewer points after removal are dropped before any normal is
            // computed. When ExclusionZeroTriangles is set, a face whose closed polyline yields no
            // localToWorldMatrix is dropped as well.
            if (outPoint.Length > 2)
            {
                // ゼロ平面は除外する（１平面としてレンダリングしたくない）。
                if (ExclusionZeroTriangles && new Ge3dPolyline(outPoint, true).localToWorldMatrix() == null)
                {
                    return;
                }
                // 法線ベクトルの算出
                Ge3dPoint normal = GbGraphicsWork.NormalVectorOfPoints(outPoint);
                AppendFace(outPoint, normal, outTexPoint, vertex_flag);
            }
        }

        public void addFace(Ge3dPoint[] points, Ge3dPoint normal, int vertex_flag)
        {
            Ge3dPoint[] outPoint = null;
            RemoveDuplicatePoints(points, out outPoint);
            AppendFace(outPoint, normal, null, vertex_flag);
        }

        public void addFace(Ge3dPoint[] points, int vertex_flag)
        {
            Ge3dPoint[] outPoint = null;
            RemoveDuplicatePoints(points, out outPoint);
            if (outPoint.Length > 2)
            {
                // ゼロ平面は除外する（１平面としてレンダリングしたくない）。
                if (ExclusionZeroTriangles && new Ge3dPolyline(outPoint, true).localToWorldMatrix() == null)
                {
                    return;
                }
                // 法線ベクトルの算出
                Ge3dPoint normal = GbGraphicsWork.NormalVectorOfPoints(outPoint);
                AppendFace(outPoint, normal, null, vertex_flag);
            }
        }

        /// <summary>
        /// For each index group in normalRef, every normal in the group gets added to it each other
        /// group normal whose dot product with it exceeds cos(angle), and the sum is normalised
        /// back into pNormal. Groups with one index or none are left alone.
        /// </summary>
        private static void SmoothNormals(List<List<int>> normalRef, Ge3dPoint[] pNormal, double angle)
        {
            double calcAngle = angle;
            // An angle below 1e-6 counts as unset and is replaced by system variable 8223, read in
            // degrees.
            if (angle < 1.0e-6)
            {
                calcAngle = GeAngle.DegreesToRadians(GbSystemVariable.GetDouble(8223));
            }
            double cosTheta = Math.Cos(calcAngle);

            int outerLoop = normalRef.Count;
            for (int i = 0; i < outerLoop; i++)
            {

                List<int> refNormals = normalRef[i];
                int refNormals_i_br = refNormals.Count;

                if (refNormals_i_br <= 1)
                {
                    continue;
                }

                Ge3dPoint[] pNormalNew = new Ge3dPoint[refNormals_i_br];

                for (int j = 0; j < refNormals_i_br; j++)
                {
                    pNormalNew[j] = pNormal[refNormals[j]];
                }

                for (int j = 0; j < refNormals_i_br; j++)
                {
                    Ge3dPoint pNormal1 = pNormal[refNormals[j]];
                    for (int k = 0; k < refNormals_i_br; k++)
                    {
                        if (j == k)
                        {
                            continue;
                        }
                        Ge3dPoint pNormal2 = pNormal[refNormals[k]];

                        // For unit normals the dot product is the cosine of the angle between
                        // them. With a 30° limit (cos ≈ 0.866), two normals 20° apart (dot ≈ 0.94)
                        // are summed and two normals 40° apart (dot ≈ 0.77) are not.
                        if (pNormal1.dotProduct(ref pNormal2) > cosTheta)
                        {
                            // 平滑化
                            pNormalNew[j].@add(ref pNormal2);
                        }
                    }
                }

                // Each sum is normalised with unitVector before it replaces the original entry.
                for (int j = 0; j < refNormals_i_br; j++)
                {
                    Ge3dPoint pt = pNormalNew[j].unitVector();
                    pNormal[refNormals[j]] = pt;
                }
            }
        }

        /// <summary>
        /// Keeps pv[i] unless it equals pv[i+1] within 1e-6, with the last point compared against
        /// the first, and keeps the matching texture point along with it. For example, A,B,B,C,A
        /// gives A,B,C: the first B matches the second B, and the last A matches the first point.
        /// An empty array gives empty results, and a single point is compared with itself and
        /// dropped.
        /// </summary>
        private void RemoveDuplicatePoints(Ge3dPoint[] pv, Ge2dPoint[] ptex,
                   out Ge3dPoint[] pf, out Ge2dPoint[] fptr)
        {
            int i;
            int k = pv.Length;

            System.Diagnostics.Debug.Assert(k == ptex.Length);

            var texlist = new List<Ge2dPoint>(k);
            var flist = new List<Ge3dPoint>(k);

            for (i = 0; i < k; i++)
            {
                Ge3dPoint w;
                if (i == k - 1)
                {
                    w = pv[0];
                }
                else
                {
                    w = pv[i + 1];
                }
                Ge3dPoint v = w;
                if (pv[i].Equals(ref v, 1.0e-6))
                {
                    continue;
                }
                flist.Add(pv[i]);
                texlist.Add(ptex[i]);
            }
            pf = flist.ToArray();
            fptr = texlist.ToArray();
        }

        /// <summary>
        /// Same rule as the texture overload, applied to points only.
        /// </summary>
        private void RemoveDuplicatePoints(Ge3dPoint[] pv,
                   out Ge3dPoint[] pf)
        {
            int i;
            int k = pv.Length;
            var flist = new List<Ge3dPoint>(k);

            for (i = 0; i < k; i++)
            {
                Ge3dPoint w;
                if (i == k - 1)
                {
                    w = pv[0];
                }
                else
                {
                    w = pv[i + 1];
                }
                Ge3dPoint v = w;
                if (pv[i].Equals(ref v, 1.0e-6))
                {
                    continue;
                }
                flist.Add(pv[i]);
            }
            pf = flist.ToArray();
        }

        /// <summary>
        /// A face with two or fewer points adds nothing to any list or to totalPoints.
        /// </summary>
        private void AppendFace(Ge3dPoint[] points, Ge3dPoint normal, Ge2dPoint[] tex_points, int vertex_flag)
        {
            if (points.Length <= 2)
            {
                return;
            }

            normals.Add(normal);
            faces.Add(points);
            vertex.Add(vertex_flag);
            if (tex_points != null)
            {
                texFaces.Add(tex_points);
            }

            totalPoints += points.Length;
        }

        /// <summary>
        /// Read by the two overloads that compute the normal; when true, they skip faces that have
        /// no local frame.
        /// </summary>
        public static bool ExclusionZeroTriangles = true;

        public static int FigureVertex = 4;
        public static int FigureNormal = 4;
    }
}
