namespace SG2
{
    /// <summary>
    /// Read side of UserQuestEnemySkillSkillEffectReductionDataMap, as the game reads it.
    /// </summary>
    public partial interface IUserQuestEnemySkillSkillEffectReductionDataMap
    {
    }
}
