namespace SG2
{
    /// <summary>
    /// Read side of MasterCharacterParamTypeDataMap, as the game reads it.
    /// </summary>
    public partial interface IMasterCharacterParamTypeDataMap
    {
    }
}
