namespace SG2
{
    /// <summary>
    /// Read side of MasterCharacterSkillDataMap, as the game reads it.
    /// </summary>
    public partial interface IMasterCharacterSkillDataMap
    {
    }
}
