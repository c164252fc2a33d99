namespace SG2
{
    /// <summary>
    /// Read side of MasterQuestAchievementConditionDataMap, as the game reads it.
    /// </summary>
    public partial interface IMasterQuestAchievementConditionDataMap
    {
    }
}
