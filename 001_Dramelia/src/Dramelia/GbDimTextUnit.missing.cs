using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Dramelia
{
    public partial class GbDimTextUnit
    {
        /// <summary>
        /// Puts the outline of the unit into buffer: each shown part's text box as a closed ring
        /// and the frame polygon. startIndex 0 clears the buffer first.
        /// </summary>
        public void expand(GbGraphicsWork buffer, int startIndex, double tol)
        {
            if (startIndex == 0) buffer.initialize();
            foreach (GbText t in parts())
            {
                Ge3dPoint[] pts = t.extentPoly();
                if (pts == null) continue;
                for (int i = 0; i < pts.Length; i++) buffer.addPoint(ref pts[i], VertexType.Normal);
                buffer.addPoint(ref pts[0], VertexType.Close);
            }
            if (m_polygon != null) m_polygon.expand(buffer, buffer.count, tol);
        }

        /// <summary>Prefix, value (unless hidden), tolerance and suffix texts that have characters.</summary>
        private List<GbText> parts()
        {
            List<GbText> list = new List<GbText>(4);
            if (m_text != null)
            {
                if (m_text.prefixObject != null && m_text.prefixObject.charCount(-1) > 0) list.Add(m_text.prefixObject);
                GbText v = m_text.objectText;
                if (v != null && ((v.m_state >> 2) & 1) == 0 && v.charCount(-1) > 0) list.Add(v);
            }
            if (hasTolerance() && m_tolerance.objectText.charCount(-1) > 0) list.Add(m_tolerance.objectText);
            if (m_text != null && m_text.suffixObject != null && m_text.suffixObject.charCount(-1) > 0) list.Add(m_text.suffixObject);
            return list;
        }

        /// <summary>Snaps to the corners and edges of the text boxes and the frame.</summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool oSnap(GbView view, Point point, ref Ge3dPoint snapPoint)
        {
            GbGraphicsWork work = new GbGraphicsWork(32);
            expand(work, 0, Tolerance2.Tol);
            return work.count > 0 && work.oSnap(view, point, ref snapPoint);
        }
    }
}
