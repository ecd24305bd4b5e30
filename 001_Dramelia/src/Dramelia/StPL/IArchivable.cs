namespace Dramelia.StPL
{
    using System.IO;

    /// <summary>
    /// GHLファイル入出力を管理するインターフェイスです。
    /// </summary>
    public interface IArchivable
    {
        /// <summary>
        /// オブジェクトが出力するストリームのデータを作成します。
        /// </summary>
        /// <param name="writer">ストリームの出力クラス</param>
        void writeObject(ObjectWriter writer);

        /// <summary>
        /// オブジェクトが出力するファイルのデータを作成する関数
        /// </summary>
        /// <param name="writer">BLOCKのデータバッファ</param>
        void writeTo(BinaryWriter writer);

        /// <summary>
        /// オブジェクトが入力するストリームのデータを作成します。
        /// </summary>
        /// <param name="reader">ストリームの入力クラス</param>
        void readObject(ObjectReader reader);

        /// <summary>
        /// オブジェクトが入力するファイルのデータを作成する関数
        /// </summary>
        /// <param name="reader">BLOCKのデータバッファ</param>
        void readFrom(BinaryReader reader);
    }
}
