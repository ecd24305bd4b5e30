namespace Dramelia.StPL
{
    using System.IO;

    /// <summary>
    /// 文字列を管理するインターフェイスです。
    /// </summary>
    public interface IPrintable
    {
        /// <summary>
        /// 保持している文字列を”,”区切りで出力します。
        /// </summary>
        /// <param name="writer">出力ファイルのストリームライター</param>
        void printOn(StreamWriter writer);
    }
}
