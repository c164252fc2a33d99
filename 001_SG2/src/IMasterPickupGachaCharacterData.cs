namespace SG2
{
    /// <summary>
    /// ピックアップ対象のキャラクターのデータ
    /// </summary>
    public partial interface IMasterPickupGachaCharacterData
    {
        /// <summary>
        /// キャラクターID
        /// </summary>
        uint characterId { get; }

        /// <summary>
        /// 初期レベル
        /// </summary>
        uint level { get; }

        /// <summary>
        /// 初期スキルレベル
        /// </summary>
        uint skillLevel { get; }

        /// <summary>
        /// ラック値
        /// </summary>
        uint luck { get; }
    }
}
