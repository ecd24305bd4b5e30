namespace Dramelia
{
	/// <summary>
	/// Hatch pattern kinds returned by hatchType(). Tile, brick and free return the literals 2, 3 and 4.
	/// </summary>
	public enum LstHatch : int
	{
		kHatchLine = 0,
		KHatchMultiline = 1,
		kHatchTile = 2,
		kHatchBrick = 3,
		kHatchFree = 4,
		kHatchGradation = 5
	}
}
