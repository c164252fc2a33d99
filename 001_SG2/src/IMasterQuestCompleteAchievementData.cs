namespace SG2
{
    /// <summary>
    /// クエスト全クリア報酬のマスター
    /// </summary>
    public partial interface IMasterQuestCompleteAchievementData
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
    }
}
