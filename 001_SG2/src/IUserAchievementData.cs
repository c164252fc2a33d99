namespace SG2
{
    /// <summary>
    /// バトルチャレンジ達成日時のデータ
    /// </summary>
    public partial interface IUserAchievementData
    {
        /// <summary>
        /// クリア日時
        /// </summary>
        uint createdAt { get; }
    }
}
