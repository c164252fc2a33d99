namespace SG2
{
    /// <summary>
    /// Read side of MasterCharacterDataMap, as the game reads it.
    /// </summary>
    public partial interface IMasterCharacterDataMap
    {
    }
}
