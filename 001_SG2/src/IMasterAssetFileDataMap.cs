namespace SG2
{
    /// <summary>
    /// Read side of MasterAssetFileDataMap, as the game reads it.
    /// </summary>
    public partial interface IMasterAssetFileDataMap
    {
    }
}
