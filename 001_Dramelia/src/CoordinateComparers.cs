/*
 * Three comparers that order VertexRef values by one coordinate (x, y or z) of their Point, for
 * sorting or searching in lists and arrays. Each returns 1, -1 or 0 and treats equal values as a
 * tie.
 */
using System.Collections.Generic;

/// <summary>
/// X座標で比較する.
/// </summary>
internal class XCoordinateComparer : IComparer<VertexRef>
{
	public int Compare(VertexRef arg1, VertexRef arg2)
	{
		double v1 = arg1.Point.x;
		double v2 = arg2.Point.x;
		// If either value is NaN, both comparisons are false, so the pair counts as equal.
		if (v1 > v2)
		{
			return 1;
		}
		if (v1 < v2)
		{
			return -1;
		}
		return 0;
	}
}

/// <summary>
/// Y座標で比較する.
/// </summary>
internal class YCoordinateComparer : IComparer<VertexRef>
{
	public int Compare(VertexRef arg1, VertexRef arg2)
	{
		double v1 = arg1.Point.y;
		double v2 = arg2.Point.y;
		if (v1 > v2)
		{
			return 1;
		}
		if (v1 < v2)
		{
			return -1;
		}
		return 0;
	}
}

/// <summary>
/// Z座標で比較する.
/// </summary>
internal class ZCoordinateComparer : IComparer<VertexRef>
{
	public int Compare(VertexRef arg1, VertexRef arg2)
	{
		double v1 = arg1.Point.z;
		double v2 = arg2.Point.z;
		if (v1 > v2)
		{
			return 1;
		}
		if (v1 < v2)
		{
			return -1;
		}
		return 0;
	}
}
