namespace Dramelia.StPL
{
    /// <summary>
    /// 特殊な形式のコールバックを取り扱うインターフェイスです。
    /// </summary>
    public interface IBlockClosure
    {
        /// <summary>
        /// 特殊な形式の関数
        /// </summary>
        /// <param name="argument">セットされている変数インスタンス</param>
        /// <returns>処理結果変数</returns>
        object value(object argument);
    }
}
