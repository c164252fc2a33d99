namespace SG2
{
    /// <summary>
    /// Read side of MasterEnemySkillDataMap, as the game reads it.
    /// </summary>
    public partial interface IMasterEnemySkillDataMap
    {
    }
}
