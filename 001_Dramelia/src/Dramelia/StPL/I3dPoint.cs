namespace Dramelia.StPL
{
    using Dramelia;

    /// <summary>
    /// XYZ値を管理するインターフェイスです。
    /// </summary>
    public interface I3dPoint : I2dPoint
    {
        /// <summary>
        /// １次元のZ値を取得または設定します。
        /// </summary>
        double Z { get; set; }
    }
}
