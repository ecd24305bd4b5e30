namespace Dramelia.StPL
{
    using Dramelia;

    /// <summary>
    /// XY値を管理するインターフェイスです。
    /// </summary>
    public interface I2dPoint
    {
        /// <summary>
        /// １次元のX値を取得または設定します。
        /// </summary>
        double X { get; set; }
        
        /// <summary>
        /// １次元のY値を取得または設定します。
        /// </summary>
        double Y { get; set; }
    }
}
