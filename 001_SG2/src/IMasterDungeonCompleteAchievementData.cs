namespace SG2
{
    public partial interface IMasterDungeonCompleteAchievementData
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
