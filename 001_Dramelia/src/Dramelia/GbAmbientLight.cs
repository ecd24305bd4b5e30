namespace Dramelia
{
	/// <summary>
	/// 全方向への光源: light that reaches every face alike; it has no place and no direction.
	/// </summary>
	public class GbAmbientLight : GbLight
	{
		public override ObjectType objectType { get { return ObjectType.AmbientLight; } }

		public override bool isAmbientLight() { return true; }
	}
}
