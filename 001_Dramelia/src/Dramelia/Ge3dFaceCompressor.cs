/*
 * Collects mesh faces in one list, each face an array of points. A face is either gathered through
 * an index array into a new array or stored as given, and any face with fewer than three points is
 * dropped without notice.
 */
using System.Collections.Generic;

namespace Dramelia
{
    /// <summary>
    /// ポイントの配列からのメッシュ面作成
    /// </summary>
    public partial class Ge3dFaceCompressor
    {
        private List<Ge3dPoint[]> m_list;
        //端点の配列 ポイント丸ごとを収容

        /// <summary>
        /// 
        /// </summary>
        /// <param name="capacity">初期容量</param>
        public Ge3dFaceCompressor(int capacity)
        {
            m_list = new List<Ge3dPoint[]>(capacity);
        }
        /// <summary>
        /// インデックス指定で面を追加
        /// </summary>
        /// <param name="points">点列</param>
        /// <param name="idxPoint">点インデックス</param>
        public void addFace(Ge3dPoint[] points, int[] idxPoint)
        {
            int len = idxPoint.Length;
            if (len > 2)
            {
                int i;
                Ge3dPoint[] pts = new Ge3dPoint[len];
                for (i = 0; i < len; ++i)
                {
                    // Every index must lie within points; the selected element is placed in this
                    // face's own new array.
                    pts[i] = points[idxPoint[i]];
                }
                m_list.Add(pts);
            }
        }
        /// <summary>
        /// 面を追加
        /// </summary>
        /// <param name="points">点列</param>
        public void addFace(Ge3dPoint[] points)
        {
            if (points.Length > 2)
            {
                // Arrays are reference types, so the caller's array itself is kept, and later
                // changes to it show up in the stored face.
                m_list.Add(points);
            }
        }
    }
}
