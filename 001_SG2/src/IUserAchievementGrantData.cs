namespace SG2
{
    public partial interface IUserAchievementGrantData
    {
        /// <summary>
        /// NEW! 表示フラグ
        /// </summary>
        bool isNew { get; }
    }
}
