namespace SG2
{
    /// <summary>
    /// 抽選対象キャラクターのデータ
    /// </summary>
    public partial interface IMasterGachaCharacterData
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
        /// レア度ごとの累積確率ウェイト値
        /// </summary>
        uint cumulativeWeight { get; }

        /// <summary>
        /// フリーガチャ用ボーナス排出確率
        /// </summary>
        uint freeBonusCount { get; }
    }
}
