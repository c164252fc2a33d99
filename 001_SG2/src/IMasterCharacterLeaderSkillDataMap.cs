namespace SG2
{
    /// <summary>
    /// Read side of MasterCharacterLeaderSkillDataMap, as the game reads it.
    /// </summary>
    public partial interface IMasterCharacterLeaderSkillDataMap
    {
    }
}
