using System.Runtime.InteropServices;
using Dramelia.StPL;

namespace Dramelia
{
	public abstract partial class GbHatching
	{
		/// <summary>
		/// Fills the closed curve with this pattern and appends the hatch segments (start point
		/// Normal, end point Break) to buffer; startIndex 0 clears the buffer first, as the
		/// curves' own expand does. The segments are worked out once in the pattern's plane
		/// (position) and kept in m_buffer/m_flags, which follow later transforms; reset() drops
		/// them when the outline changes.
		/// </summary>
		public void expand(Ge3dCurve crv, GbGraphicsWork buffer, int startIndex)
		{
			using (new Lock(GlobalLocker))
			using (new Lock(GlobalLocker2))
			{
				if (startIndex == 0) buffer.initialize();
				if (m_buffer == null && crv != null)
				{
					Ge3dMatrix pos = m_position ?? crv.localToWorldMatrix() ?? Ge3dMatrix.Unity;
					Ge3dMatrix inv = pos.invertedCopy();
					Ge2dPolyline poly2D;
					Ge3dPolyline pl = crv as Ge3dPolyline;
					if (pl != null)
					{
						pl = (Ge3dPolyline)pl.Clone();
						pl.transformBy(inv);
						poly2D = new Ge2dPolyline(pl);
					}
					else
					{
						Ge3dPoint[] pts = crv.asLineSegments();
						Ge2dPoint[] p2 = new Ge2dPoint[pts == null ? 0 : pts.Length];
						for (int i = 0; i < p2.Length; i++) { inv.applyToPoint(ref pts[i]); p2[i] = new Ge2dPoint(pts[i].x, pts[i].y); }
						poly2D = new Ge2dPolyline(p2, true);
					}
					build(poly2D, pos);
				}
				append(buffer);
			}
		}

		/// <summary>The same for a 2D curve; the pattern plane is the XY plane of position.</summary>
		public void expand(Ge2dCurve crv, GbGraphicsWork buffer, int startIndex)
		{
			using (new Lock(GlobalLocker))
			using (new Lock(GlobalLocker2))
			{
				if (startIndex == 0) buffer.initialize();
				if (m_buffer == null && crv != null)
				{
					Ge3dMatrix pos = m_position ?? Ge3dMatrix.Unity;
					Ge2dMatrix inv = pos.invertedCopy().as2dMatrix();
					Ge2dPolyline poly2D = crv as Ge2dPolyline;
					if (poly2D != null)
					{
						poly2D = (Ge2dPolyline)poly2D.Clone();
						poly2D.transformBy(inv);
					}
					else
					{
						Ge2dPoint[] pts = crv.asLineSegments();
						if (pts != null) for (int i = 0; i < pts.Length; i++) inv.applyToPoint(ref pts[i]);
						poly2D = new Ge2dPolyline(pts ?? new Ge2dPoint[0], true);
					}
					build(poly2D, pos);
				}
				append(buffer);
			}
		}

		/// <summary>Runs the pattern over the outline's box and keeps the segments in world space.</summary>
		private void build(Ge2dPolyline poly2D, Ge3dMatrix pos)
		{
			m_buffer = new Ge3dPoint[0];
			m_flags = new VertexType[0];
			if (poly2D.pointCount < 3) return;
			Ge2dBox box = new Ge2dBox();
			poly2D.boundingBox(box);
			Ge2dPoint min = box.p0, max = box.p1;
			GbGraphicsWork work = new GbGraphicsWork(100);
			expand_(work, poly2D, ref min, ref max);
			m_buffer = new Ge3dPoint[work.count];
			m_flags = new VertexType[work.count];
			for (int i = 0; i < work.count; i++)
			{
				Ge3dPoint p = work.vertices[i];
				pos.applyToPoint(ref p);
				m_buffer[i] = p;
				m_flags[i] = work.flags[i];
			}
		}

		private void append(GbGraphicsWork buffer)
		{
			if (m_buffer == null) return;
			for (int i = 0; i < m_buffer.Length; i++) buffer.addPoint(ref m_buffer[i], m_flags[i]);
		}
	}
}
