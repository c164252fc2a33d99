namespace SG2
{
    /// <summary>
    /// Read side of MasterInitialCharacterGroupGrantDataMap, as the game reads it.
    /// </summary>
    public partial interface IMasterInitialCharacterGroupGrantDataMap
    {
    }
}
