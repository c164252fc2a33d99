namespace SG2
{
    /// <summary>
    /// Read side of MasterCharacterAbilityDataMap, as the game reads it.
    /// </summary>
    public partial interface IMasterCharacterAbilityDataMap
    {
    }
}
