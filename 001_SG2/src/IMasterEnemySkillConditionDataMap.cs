namespace SG2
{
    /// <summary>
    /// Read side of MasterEnemySkillConditionDataMap, as the game reads it.
    /// </summary>
    public partial interface IMasterEnemySkillConditionDataMap
    {
    }
}
