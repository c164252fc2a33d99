namespace SG2
{
    /// <summary>
    /// Read side of MasterEnemyParamLevelTypeDataMap, as the game reads it.
    /// </summary>
    public partial interface IMasterEnemyParamLevelTypeDataMap
    {
    }
}
