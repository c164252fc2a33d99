namespace SG2
{
    public partial interface IMasterQuestAchievementConditionData
    {
        /// <summary>
        /// 条件クリアタイプ
        /// </summary>
        uint type { get; }

        /// <summary>
        /// 効果値1
        /// </summary>
        uint effectValue1 { get; }

        /// <summary>
        ///  効果値2
        /// </summary>
        uint effectValue2 { get; }

        /// <summary>
        ///  効果値3
        /// </summary>
        uint effectValue3 { get; }
    }
}
