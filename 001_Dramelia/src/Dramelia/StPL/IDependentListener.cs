namespace Dramelia.StPL
{
    /// <summary>
    /// へーサー実行を管理するインターフェイスです。
    /// </summary>
    public interface IDependentListener
    {
        /// <summary>
        /// 関数実行主体があった場合に、その実行命令を管理する関数です。
        /// </summary>
        /// <param name="evt">変更命令イベント</param>
        void update(DependentEvent evt);
    }
}
