namespace Dramelia
{
	/// <summary>
	/// 空環境: light from the whole sky; the renderer always takes it.
	/// </summary>
	public class GbSkyLight : GbLight
	{
		public override ObjectType objectType { get { return ObjectType.SkyLight; } }

		public override bool isSkyLight() { return true; }
	}
}
