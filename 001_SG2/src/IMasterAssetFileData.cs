/*
 * Describes one master/asset file entry by URL index, id, start, length and checksum.
 */
namespace SG2
{
    /// <summary>
    /// Masterデータ/アセットファイル情報テーブルデータのインターフェース。
    /// </summary>
    public interface IMasterAssetFileData
    {
        uint urlIndex { get; }
        string id { get; }
        uint start { get; }
        uint length { get; }
        string checksum { get; }
    }
}
