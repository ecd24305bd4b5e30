/// <summary>
/// 順番、変換行列とポリライン.
/// </summary>
internal class PolylineTransform
{
	/// <summary>
	/// Order value carried with the matrix and polyline it pairs.
	/// </summary>
	public int Order;
	public Dramelia.Ge3dMatrix Matrix;
	public Dramelia.Ge3dPolyline Polyline;
}
