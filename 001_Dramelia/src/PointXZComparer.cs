/*
 * Orders sort items by world x, then by absolute world z. Example: with equal x, z values of -3
 * and 1 put the second item first.
 */
using System;
using System.Collections.Generic;
using Dramelia;
using Dramelia.StPL;

internal class PointXZComparer : IComparer<PointSortItem>
{
	public virtual int Compare(PointSortItem p0, PointSortItem p1)
	{
		double z0;
		double z1;
		double x0 = p0.WorldPoint.x;
		double x1 = p1.WorldPoint.x;
		if (x0 > x1)
		{
			return 1;
		}
		if (x0 < x1)
		{
			return -1;
		}
		z0 = Math.Abs(p0.WorldPoint.z);
		z1 = Math.Abs(p1.WorldPoint.z);
		if (z0 > z1)
		{
			return 1;
		}
		if (z0 < z1)
		{
			return -1;
		}
		return 0;
	}
}
