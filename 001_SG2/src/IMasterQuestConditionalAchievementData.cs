namespace SG2
{
    /// <summary>
    /// 条件クリア報酬のマスター
    /// 
    /// バトル終了（クエストクリア）時に条件を達成すると、報酬が増加するボーナス
    /// </summary>
    public partial interface IMasterQuestConditionalAchievementData
    {
        /// <summary>
        /// 報酬ID
        /// </summary>
        uint achievementId { get; }

        /// <summary>
        /// 報酬名
        /// </summary>
        TranslatedString name { get; }

        /// <summary>
        /// 報酬
        /// </summary>
        MasterRewardData reward { get; }

        /// <summary>
        ///  達成条件
        /// </summary>
        MasterQuestAchievementConditionData condition { get; }

        /// <summary>
        /// 制限の有無
        /// </summary>
        bool hasLimit { get; }
    }
}
