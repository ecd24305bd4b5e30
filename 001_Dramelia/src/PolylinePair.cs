/// <summary>
/// A plain data holder pairing a start and an end 2D polyline with a numeric weight.
/// </summary>
internal class PolylinePair
{
	public PolylinePair()
	{
	}

	public Dramelia.Ge2dPolyline StartPolyline;

	public Dramelia.Ge2dPolyline EndPolyline;

	public double Weight;
}
