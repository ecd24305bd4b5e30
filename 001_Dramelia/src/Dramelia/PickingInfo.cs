/*
 * Holds one pick result: an object id, a face number, an edge number and a depth. Constructors
 * that omit the face or edge set it to -1, and those that omit depth set 0. Equality compares all
 * four values, with depth allowed a small tolerance.
 */
using System;

namespace Dramelia
{
    public class PickingInfo
    {
        protected int m_oid;
        public int oid
        {
            get { return m_oid; }
            set { m_oid = value; }
        }

        protected int m_faceNo;
        public int faceNo
        {
            get { return m_faceNo; }
            set { m_faceNo = value; }
        }

        protected int m_edgeNo;
        public int edgeNo
        {
            get { return m_edgeNo; }
            set { m_edgeNo = value; }
        }

        protected float m_depth;
        public float depth
        {
            get { return m_depth; }
            set { m_depth = value; }
        }

        public PickingInfo(int id, int fno, int eno, float depth)
        {
            m_oid = id;
            m_faceNo = fno;
            m_edgeNo = eno;
            m_depth = depth;
        }

        /// <summary>
        /// Builds a result whose depth stays 0, so it equals any other result with the same ids and
        /// a near-zero depth.
        /// </summary>
        public PickingInfo(int id, int fno, int eno)
        {
            m_oid = id;
            m_faceNo = fno;
            m_edgeNo = eno;
            m_depth = 0.0f;
        }

        public PickingInfo(int id)
        {
            m_oid = id;
            m_faceNo = -1;
            m_edgeNo = -1;
            m_depth = 0.0f;
        }

        /// <summary>
        /// Builds a result with every id at -1, marking no picked object.
        /// </summary>
        public PickingInfo()
        {
            m_oid = -1;
            m_faceNo = -1;
            m_edgeNo = -1;
            m_depth = 0.0f;
        }

        public override bool Equals(Object o)
        {
            if (Object.ReferenceEquals(this, o))
            {
                return true;
            }

            if (Object.ReferenceEquals(o, null))
            {
                return false;
            }

            // The 'as' cast also accepts subclasses, which are then compared on these four fields
            // only.
            PickingInfo pinfo = o as PickingInfo;
            if (Object.ReferenceEquals(pinfo, null))
            {
                return false;
            }

            // Depth uses a 1e-6 tolerance rather than exact float equality: depths 0.5 and
            // 0.5000004 differ by about 4e-7, so they count as equal.
            if (m_oid == pinfo.m_oid &&
                m_faceNo == pinfo.m_faceNo &&
                m_edgeNo == pinfo.m_edgeNo &&
                Math.Abs(m_depth - pinfo.m_depth) < 1.0e-6)
            {
                return true;
            }
            return false;
        }
    }
}
