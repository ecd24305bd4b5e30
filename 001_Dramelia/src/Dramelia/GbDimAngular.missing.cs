using System;

namespace Dramelia
{
	public partial class GbDimAngular
	{
		/// <summary>
		/// Works out the angle's own geometry in local coordinates: the vertex where the two
		/// measured lines meet (the first control point when they are parallel), the radius out
		/// to the arc point (control 4), and of the four sectors the two lines make, the one that
		/// holds the arc point. m_points[0] and [1] become the arc ends on the sector's edges in
		/// counter-clockwise order, m_points[2] the arc point, and m_angleS/m_angleE their angles.
		/// Example: lines along +x and +y from the origin, arc point (1,1): ends (√2,0) and
		/// (0,√2), angles 0 and 90°.
		/// </summary>
		protected override void upDateDimPoints(GbDimension.GbDimWork work)
		{
			base.upDateDimPoints(work);
			Ge3dPoint[] c = work.m_control;
			if (c.Length < 5) return;
			Ge3dLine line0 = new Ge3dLine(ref c[0], ref c[1]);
			Ge3dLine line1 = new Ge3dLine(ref c[2], ref c[3]);
			Ge3dPoint center = new Ge3dPoint();
			if (!line0.intersectWith(line1, ref center)) center = c[0];
			work.m_center = center;
			double radius = c[4].distance(ref center);
			Ge3dPoint d0 = (c[1] - c[0]).unitVector();
			Ge3dPoint d1 = (c[3] - c[2]).unitVector();
			double ap = regulateAngle(center, c[4]).GetRadians();
			double a0p = regulateAngle(Math.Atan2(d0.y, d0.x)), a1p = regulateAngle(Math.Atan2(d1.y, d1.x));
			double start = a0p, end = a1p;
			bool found = false;
			for (int k = 0; k < 4 && !found; k++)
			{
				double a0 = (k & 1) == 0 ? a0p : regulateAngle(a0p + Math.PI);
				double a1 = (k & 2) == 0 ? a1p : regulateAngle(a1p + Math.PI);
				double span = regulateAngle(a1 - a0);
				if (span > c_aTol && span <= Math.PI + c_aTol && regulateAngle(ap - a0) <= span + c_aTol)
				{ start = a0; end = a1; found = true; }
				else
				{
					span = regulateAngle(a0 - a1);
					if (span > c_aTol && span <= Math.PI + c_aTol && regulateAngle(ap - a1) <= span + c_aTol)
					{ start = a1; end = a0; found = true; }
				}
			}
			work.m_angleS = GeAngle.FromRad(start);
			work.m_angleE = GeAngle.FromRad(end);
			work.m_points[0] = new Ge3dPoint(center.x + Math.Cos(start) * radius, center.y + Math.Sin(start) * radius, center.z);
			work.m_points[1] = new Ge3dPoint(center.x + Math.Cos(end) * radius, center.y + Math.Sin(end) * radius, center.z);
			work.m_points[2] = c[4];
			work.m_vectorX = (work.m_points[0] - center).unitVector();
			work.m_vectorY = (work.m_points[1] - center).unitVector();
		}
	}
}
