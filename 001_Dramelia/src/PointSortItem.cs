/*
 * Holds an index together with two 2D points and one 3D point.
 */
using Dramelia;

internal class PointSortItem
{
	public int Index;

	public Ge2dPoint Point;

	public Ge2dPoint OtherPoint;

	public Ge3dPoint WorldPoint;
}
