namespace SG2
{
    /// <summary>
    /// Read side of UserQuestEnemySkillStateDataMap, as the game reads it.
    /// </summary>
    public partial interface IUserQuestEnemySkillStateDataMap
    {
    }
}
