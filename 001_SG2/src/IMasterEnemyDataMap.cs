namespace SG2
{
    /// <summary>
    /// Read side of MasterEnemyDataMap, as the game reads it.
    /// </summary>
    public partial interface IMasterEnemyDataMap
    {
    }
}
