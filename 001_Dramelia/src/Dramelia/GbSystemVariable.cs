namespace Dramelia
{
	using Dramelia.StPL;
	using System.Windows.Forms;

	/// <summary>
	/// 各バージョンの初期値を設定するデリゲートです。
	/// </summary>
	public delegate void initializeDelegate(GbSystemVariable o);

	/// <summary>
	/// バージョンを確認するデリゲートです。
	/// </summary>
	public delegate void versionCheckDelegate(GbSystemVariable o, int readVersion, int currentVersion);

	/// <summary>
	/// バージョンを確認するデリゲートです。
	/// </summary>
	public delegate void VersionCheckDelegate(int readVersion, int currentVersion);
}
