/// <summary>
/// Holds a single static, writable switch that starts out true.
/// </summary>
internal class FeatureFlags
{
	public static bool Enabled = true;
}
