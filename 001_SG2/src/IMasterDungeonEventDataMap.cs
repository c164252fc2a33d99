namespace SG2
{
    /// <summary>
    /// Read side of MasterDungeonEventDataMap, as the game reads it.
    /// </summary>
    public partial interface IMasterDungeonEventDataMap
    {
    }
}
