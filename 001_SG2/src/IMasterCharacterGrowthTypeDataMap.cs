namespace SG2
{
    /// <summary>
    /// Read side of MasterCharacterGrowthTypeDataMap, as the game reads it.
    /// </summary>
    public partial interface IMasterCharacterGrowthTypeDataMap
    {
    }
}
