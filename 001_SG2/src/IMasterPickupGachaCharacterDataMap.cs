/*
 * Pairs a uint key with an array of pickup characters; IMasterGachaData holds an array of these
 * maps.
 */
namespace SG2
{
    /// <summary>
    /// ピックアップ対象キャラクターのデータマップ
    /// </summary>
    public partial interface IMasterPickupGachaCharacterDataMap
    {
        uint key { get; }
        MasterPickupGachaCharacterData[] value { get; }
    }
}
