namespace SG2
{
    /// <summary>
    /// Read side of MasterEnemySkillMetaDataMap, as the game reads it.
    /// </summary>
    public partial interface IMasterEnemySkillMetaDataMap
    {
    }
}
